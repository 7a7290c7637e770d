// Stand-in for the real device controller on a USB serial port: what the device does with each
// CBOR request (database, firmware headers, manufacturer info, clock and elevated access).
using System;
using System.Collections.Generic;
using System.Formats.Cbor;
using System.Linq;
using System.Reactive.Concurrency;
using customizerDriversLib.Protocol.Responses;
using TS200Security;

namespace DeviceSimulator
{
    /// <summary>
    /// Answers a decoded request map with a reply map: "status" (0 or a negative device error),
    /// "cmd" and the command's fields. Missing or mistyped fields give status -4.
    /// </summary>
    public class DeviceModel
    {
        private const int TokenSeconds = 60;

        private readonly IScheduler _scheduler;
        private readonly Random _random = new Random();

        private byte[] _seed;
        private int _seedLevel;
        private byte[] _token;
        private int _tokenLevel;
        private DateTimeOffset _tokenExpiry;

        private long _rtcTime;
        private DateTimeOffset _rtcSetAt;
        private int _rtcHours;
        private int _rtcMinutes;

        public DeviceModel(IScheduler scheduler)
        {
            _scheduler = scheduler;
            _rtcTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            _rtcSetAt = scheduler.Now;
            foreach (var item in new[]
                     {
                         new DataItem(1, DatabaseItemValueType.UInt32, 42u, 0, 100, 0),
                         new DataItem(2, DatabaseItemValueType.Float, 1.5, -10, 10, 0),
                         new DataItem(3, DatabaseItemValueType.String, "abc", 0, 16, 0),
                         new DataItem(4, DatabaseItemValueType.CBOR, new byte[] { 1, 2 }, 0, 8, 0),
                         new DataItem(5, DatabaseItemValueType.UInt16, 7u, 0, 1000, 3),
                     })
            {
                Items[item.Id] = item;
            }
            ManufacturerInfo["pid"] = 34u;
            ManufacturerInfo["brand"] = 1u;
            ManufacturerInfo["config"] = "default";
            ManufacturerInfo["sn"] = Serial;
        }

        public string Manufacturer { get; set; } = "SimMaker";
        public int Platform { get; set; } = 12;
        public int Product { get; set; } = 34;
        public string Serial { get; set; } = "123456";
        public string Firmware { get; set; } = "1.2.3";
        public string UsbVersion { get; set; } = "1.0";
        public string NormalBootloader { get; set; } = "1.0.4";
        public string RecoveryBootloader { get; set; } = "1.0.1";

        /// <summary>
        /// Access code per access level; a level not listed can't be unlocked.
        /// </summary>
        public Dictionary<int, int> AccessCodes { get; } = new Dictionary<int, int> { [3] = 1234 };

        public Dictionary<uint, DataItem> Items { get; } = new Dictionary<uint, DataItem>();

        public Dictionary<string, object> ManufacturerInfo { get; } = new Dictionary<string, object>();

        /// <summary>
        /// False once the unsecure command has run.
        /// </summary>
        public bool Secured { get; private set; } = true;

        public string IdentityLine => $"{Manufacturer},{Platform}_{Product},{Serial},{Firmware}_{UsbVersion}";

        /// <summary>
        /// Forgets the seed and the token, as a restart does.
        /// </summary>
        public void EndAccess()
        {
            _seed = null;
            _token = null;
        }

        public Dictionary<string, object> Handle(Dictionary<string, object> request)
        {
            if (!(request.TryGetValue("cmd", out var cmdObj) && cmdObj is long cmd))
            {
                return new Dictionary<string, object> { ["status"] = -4, ["fail"] = "no cmd" };
            }

            try
            {
                switch (cmd)
                {
                    case 0x00: return Read(cmd, (List<object>)request["ids"]);
                    case 0x01: return Properties(cmd, (List<object>)request["ids"]);
                    case 0x03: return ReadClock(cmd);
                    case 0x04: return Reply(cmd, "data", CborCodec.Encode(ManufacturerInfo));
                    case 0x08: return Header(cmd, (long)request["source"]);
                    case 0x10: return Write(cmd, request, (List<object>)request["data"]);
                    case 0x13: return SetClock(cmd, (long)request["time"], (long)request["lhr"], (long)request["lmin"]);
                    case 0x14: return WriteManufacturerInfo(cmd, request, CborCodec.DecodeMap((byte[])request["data"]));
                    case 0x97:
                        Secured = false;
                        return Reply(cmd);
                    case 0x98:
                        if (!HasAccess(request, 1)) return Fail(cmd, -6, "access denied");
                        return (long)request["type"] == 1 ? Reply(cmd) : Fail(cmd, -5, "unknown type");
                    case 0xD0: return AccessRequest(cmd, (int)(long)request["id"]);
                    case 0xD1: return AccessChallenge(cmd, (int)(long)request["id"], (byte[])request["key"]);
                    case 0xDD:
                        if (!HasAccess(request, 0)) return Fail(cmd, -6, "no such token");
                        _token = null;
                        return Reply(cmd);
                    default: return Fail(cmd, -7, "command not implemented");
                }
            }
            catch (Exception e) when (e is KeyNotFoundException || e is InvalidCastException || e is OverflowException ||
                                       e is InvalidOperationException || e is CborContentException)
            {
                return Fail(cmd, -4, e.Message);
            }
        }

        private Dictionary<string, object> Read(long cmd, List<object> ids)
        {
            var data = new List<object>();
            foreach (var id in ids)
            {
                if (!Items.TryGetValue(checked((uint)(long)id), out var item)) return Fail(cmd, -5, $"unknown id {id}");
                data.Add(new Dictionary<string, object> { ["id"] = item.Id, ["data"] = item.Value });
            }
            return Reply(cmd, "data", data);
        }

        private Dictionary<string, object> Properties(long cmd, List<object> ids)
        {
            var data = new List<object>();
            foreach (var id in ids)
            {
                if (!Items.TryGetValue(checked((uint)(long)id), out var item)) return Fail(cmd, -5, $"unknown id {id}");
                data.Add(new Dictionary<string, object>
                {
                    ["id"] = item.Id, ["v"] = (uint)item.Type, ["n"] = Number(item.Min), ["x"] = Number(item.Max),
                    ["l"] = (uint)item.Level, ["p"] = item.Priority, ["t"] = item.Ttl,
                });
            }
            return Reply(cmd, "data", data);
        }

        /// <summary>
        /// Checks every entry before changing any: an unknown id or a value outside the item's
        /// range (its length, for text and bytes) gives -5, a protected item without a token -6.
        /// </summary>
        private Dictionary<string, object> Write(long cmd, Dictionary<string, object> request, List<object> entries)
        {
            var changes = new List<(DataItem Item, object Value, uint? Ttl, uint? Priority)>();
            foreach (Dictionary<string, object> entry in entries)
            {
                if (!Items.TryGetValue(checked((uint)(long)entry["id"]), out var item)) return Fail(cmd, -5, $"unknown id {entry["id"]}");
                if (item.Level > 0 && !HasAccess(request, item.Level)) return Fail(cmd, -6, $"id {item.Id} is protected");
                var value = ToValue(item, entry["v"], out var size);
                if (size < item.Min || size > item.Max) return Fail(cmd, -5, $"value out of range for id {item.Id}");
                changes.Add((item, value, entry.TryGetValue("t", out var t) ? checked((uint)(long)t) : null,
                             entry.TryGetValue("p", out var p) ? checked((uint)(long)p) : null));
            }

            foreach (var change in changes)
            {
                change.Item.Value = change.Value;
                change.Item.Ttl = change.Ttl ?? change.Item.Ttl;
                change.Item.Priority = change.Priority ?? change.Item.Priority;
            }
            return Reply(cmd);
        }

        /// <summary>
        /// The value to store, and its size for the range check: the number itself, or the length
        /// of text and bytes.
        /// </summary>
        private static object ToValue(DataItem item, object v, out double size)
        {
            switch (item.Type)
            {
                case DatabaseItemValueType.String:
                    size = ((string)v).Length;
                    return v;
                case DatabaseItemValueType.CBOR:
                    size = ((byte[])v).Length;
                    return v;
                case DatabaseItemValueType.Float:
                    size = v is long or double ? Convert.ToDouble(v) : throw new InvalidCastException("not a number");
                    return size;
                default:
                    size = (long)v;
                    return (uint)Math.Clamp((long)v, 0, uint.MaxValue);
            }
        }

        private Dictionary<string, object> Header(long cmd, long source)
        {
            var version = source switch { 0 => Firmware, 1 => NormalBootloader, 2 => RecoveryBootloader, _ => null };
            if (version == null) return Fail(cmd, -5, "unknown source");
            return Reply(cmd, "data", new Dictionary<string, object>
            {
                ["version"] = version, ["Manufacturer"] = Manufacturer, ["Platform"] = (uint)Platform,
                ["app"] = source switch { 0 => "MiniApp", 1 => "MiniBoot", _ => "MiniRecovery" },
            });
        }

        private Dictionary<string, object> ReadClock(long cmd)
        {
            var reply = Reply(cmd, "time", (uint)(_rtcTime + (long)(_scheduler.Now - _rtcSetAt).TotalSeconds));
            reply["lhr"] = _rtcHours;
            reply["lmin"] = (uint)_rtcMinutes;
            return reply;
        }

        private Dictionary<string, object> SetClock(long cmd, long time, long hours, long minutes)
        {
            if (time < 0 || time > uint.MaxValue || hours < -12 || hours > 14 || minutes < 0 || minutes > 59)
            {
                return Fail(cmd, -5, "clock out of range");
            }
            _rtcTime = time;
            _rtcSetAt = _scheduler.Now;
            _rtcHours = (int)hours;
            _rtcMinutes = (int)minutes;
            return Reply(cmd);
        }

        private Dictionary<string, object> WriteManufacturerInfo(long cmd, Dictionary<string, object> request, Dictionary<string, object> fields)
        {
            if (!HasAccess(request, 1)) return Fail(cmd, -6, "access denied");
            var checkedFields = fields.ToDictionary(f => f.Key, f => f.Key switch
            {
                "pid" or "brand" => (object)checked((uint)(long)f.Value),
                "config" or "job" or "sn" => (string)f.Value,
                _ => throw new InvalidOperationException("unknown field " + f.Key),
            });
            foreach (var field in checkedFields)
            {
                ManufacturerInfo[field.Key] = field.Value;
            }
            return Reply(cmd);
        }

        private Dictionary<string, object> AccessRequest(long cmd, int level)
        {
            _seed = new byte[4];
            _random.NextBytes(_seed);
            _seedLevel = level;
            var reply = Reply(cmd, "id", (uint)level);
            reply["data"] = _seed;
            return reply;
        }

        /// <summary>
        /// The key must be what Ts200SecurityOrig computes from the last seed, the level, this
        /// level's access code and the serial number. The seed serves one challenge only.
        /// </summary>
        private Dictionary<string, object> AccessChallenge(long cmd, int level, byte[] key)
        {
            var seed = _seed;
            _seed = null;
            if (seed == null || level != _seedLevel || !AccessCodes.TryGetValue(level, out var code))
            {
                return Fail(cmd, -6, "access denied");
            }
            var expected = new Ts200SecurityOrig().CalculateKey(level, code, (byte[])seed.Clone(), Serial);
            if (expected.Length == 0 || !expected.SequenceEqual(key))
            {
                return Fail(cmd, -6, "access denied");
            }

            _token = new byte[4];
            _random.NextBytes(_token);
            _tokenLevel = level;
            _tokenExpiry = _scheduler.Now.AddSeconds(TokenSeconds);
            var reply = Reply(cmd, "id", (uint)level);
            reply["t"] = TokenSeconds;
            reply["token"] = _token;
            return reply;
        }

        /// <summary>
        /// True when the request carries the current, unexpired token of at least this level.
        /// </summary>
        private bool HasAccess(Dictionary<string, object> request, int level)
        {
            return _token != null && _scheduler.Now < _tokenExpiry && _tokenLevel >= level &&
                   request.TryGetValue("token", out var sent) && sent is List<object> bytes &&
                   bytes.Select(b => b is long l ? l : -1).SequenceEqual(_token.Select(b => (long)b));
        }

        /// <summary>
        /// Negative bounds go out as floats: the host reads a negative integer there as an error.
        /// </summary>
        private static object Number(double value)
        {
            return value >= 0 && value <= uint.MaxValue && value == Math.Floor(value) ? (uint)value : value;
        }

        private static Dictionary<string, object> Reply(long cmd, string key = null, object value = null)
        {
            var reply = new Dictionary<string, object> { ["status"] = 0, ["cmd"] = (uint)cmd };
            if (key != null) reply[key] = value;
            return reply;
        }

        private static Dictionary<string, object> Fail(long cmd, int status, string text)
        {
            return new Dictionary<string, object> { ["status"] = status, ["cmd"] = (uint)cmd, ["fail"] = text };
        }
    }
}
