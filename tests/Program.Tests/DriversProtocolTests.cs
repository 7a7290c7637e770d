/*
 * Exercises parts of customizerDriversLib on their own: the CBOR decoder, the Win32 DCB flag
 * properties read through reflection, a serial buffer that was never opened, the device mode
 * observable, CBOR reply parsing, metadata merging, RefParam equality and the access handshake of
 * DeviceAccess. The access test drives DeviceAccess through KeyCheckingLink. That link decodes
 * each command frame with CborLib, records its command code, and builds the reply with
 * RespFactory.
 */
using System;
using System.Collections.Generic;
using System.Formats.Cbor;
using System.Linq;
using System.Reflection;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using customizerDriversLib.Buffer;
using customizerDriversLib.Cbor;
using customizerDriversLib.Entry;
using customizerDriversLib.Entry.Commands;
using customizerDriversLib.Entry.DeviceConnect;
using customizerDriversLib.Entry.Metadata;
using customizerDriversLib.Interop;
using customizerDriversLib.Protocol;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Cbor.Factory;
using customizerDriversLib.Protocol.Responses.Connections;
using customizerDriversLib.Protocol.Responses.Errors.DeviceErrs;
using customizerDriversLib.Security;
using customizerDriversLib.Tasks;
using customizerDriversLib.Utility;
using Xunit;

namespace Program.Tests
{
    public class DriversProtocolTests
    {
        [Fact]
        public void CborLibRejectsAsciiAndTruncatedBytesAndFlagsTags()
        {
            var cbor = new CborLib();
            // CBorProt falls back to ASCII on these throws.
            Assert.Throws<InvalidOperationException>(() => cbor.Process(Encoding.ASCII.GetBytes("CBOR\r\n")));
            // 0xA2 opens a two-entry map and 0x63 a three-byte text string, but only two bytes
            // follow, so the reader throws CborContentException.
            Assert.Throws<CborContentException>(() => cbor.Process(new byte[] { 0xA2, 0x63, 0x63, 0x6D }));

            // {"cmd": 1(0)}: a tagged value decodes but cannot be represented.
            cbor.Process(new byte[] { 0xA1, 0x63, 0x63, 0x6D, 0x64, 0xC1, 0x00 });
            // The tag sets Error instead of throwing, and Process still returns.
            Assert.True(cbor.Error);
        }

        [Fact]
        public void DcbFlagPropertiesSetTheFlagsWordThatSetCommStateGets()
        {
            // Boxed, so every property set changes the same struct.
            object dcb = Activator.CreateInstance(typeof(BitUtil).Assembly.GetType("customizerDriversLib.Interop.Windows.Win32.WinBase+DCB"));
            // Sets booleans to value == 1 and enum properties by converting the number to the
            // enum, so one helper covers both kinds of flag.
            void Set(string name, int value)
            {
                var property = dcb.GetType().GetProperty(name);
                property.SetValue(dcb, property.PropertyType == typeof(bool) ? value == 1 : Enum.ToObject(property.PropertyType, value));
            }
            // Reads the private flags word that the properties pack into.
            uint Flags() => (uint)dcb.GetType().GetField("flags", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dcb);

            Set("FBinary", 1);
            Set("FParity", 1);
            Set("FDsrSensitivity", 1);
            Set("FAbortOnError", 1);
            // DTR handshake in bits 4-5 and RTS toggle in bits 12-13 keep bits 6 and 14.
            Set("FDtrControl", 2);
            Set("FRtsControl", 3);
            // The four booleans give 0x1, 0x2, 0x40 and 0x4000, DTR 2 at bit 4 gives 0x20, and RTS
            // 3 at bit 12 gives 0x3000, which sum to 0x7063.
            Assert.Equal(0x7063u, Flags());
            Set("FParity", 0);
            // Clearing FParity drops only bit 1: 0x7063 - 0x2 = 0x7061.
            Assert.Equal(0x7061u, Flags());
        }

        [Fact]
        public async Task SerialPortBufferWin32WriteToAPortNotOpenIsNotThrown()
        {
            var buffer = new SerialPortBufferWin32("COM9", 9600, new DeviceConfig(1000, 1000));
            // COM9 is never opened; the write must complete without an exception.
            Assert.Null(await Record.ExceptionAsync(() => buffer.WriteAsync(new byte[] { 1 })));
        }

        [Fact]
        public void DeviceMode_ChangedAfterAReaderLeft_ReachesTheNextReader()
        {
            var mode = new DeviceModeObservable(DeviceMode.ASCII);
            // The first reader takes one value and unsubscribes before the mode changes.
            Assert.Equal(DeviceMode.ASCII, mode.Modes.FirstAsync().Wait());
            mode.ChangeMode(DeviceMode.CBOR);
            // Timeout turns a change that never arrives into a failure after five seconds instead
            // of a hang.
            Assert.Equal(DeviceMode.CBOR, mode.Modes.FirstAsync(m => m == DeviceMode.CBOR).Timeout(TimeSpan.FromSeconds(5)).Wait());
        }

        [Fact]
        public void ClockReplyEastOfGmt_KeepsItsNegativeBias()
        {
            // cmd 3 yields a ReadRtcTimeResp; lhr -5 and lmin -30 must keep both signs.
            var reply = RespFactory.CreateCborResponse(new Dictionary<string, object> { ["status"] = 0, ["cmd"] = 3u, ["time"] = 1_700_000_000u, ["lhr"] = -5, ["lmin"] = -30 });
            var clock = Assert.IsType<ReadRtcTimeResp>(reply);
            Assert.Equal((-5, -30), (clock.Lhr, clock.Lmin));
        }

        [Fact]
        public void MetadataUpdate_WithTwoReportsOfOnePage_MergesThem()
        {
            var first = (IMetadata)IdnAsciiResp.Create("Maker,12_34,111111,1.2.3_1.0");
            var second = (IMetadata)IdnAsciiResp.Create("Maker,12_34,222222,1.2.4_1.0");
            // Two identity reports for one unit that differ in serial; the merged repository gives
            // the second one's serial.
            var repository = new MetadataRepository().Update(new Reports(first, second));
            Assert.Equal("222222", repository.GetMetadata<IDeviceInfo>(null).SerialNumber.Value);
        }

        [Fact]
        public void RefParam_AvailableNullDiffersFromNoneBothWays()
        {
            // true with null means a value that is present and null, which is different from no
            // value at all.
            var availableNull = new RefParam<string>(true, null);
            var none = new RefParam<string>();
            // Compared in both orders, since each call runs Equals on a different side's state.
            Assert.Equal((false, false), (availableNull.Equals(none), none.Equals(availableNull)));
        }

        [Fact]
        public async Task DeviceAccessGainsTokenWithTs200KeyAndLosesItOnRefusalOrDetach()
        {
            var identity = (IDeviceInfo)IdnAsciiResp.Create("Maker,12_34,123456,1.2.3_1.0");
            var responses = new Subject<IResponse>();
            var link = new KeyCheckingLink();
            // responses is the device's incoming stream; it is used later to report a dropped
            // connection.
            var access = new DeviceAccess(responses, Observable.Return(identity), new TS200Security.Ts200SecurityOrig(), System.Reactive.Concurrency.Scheduler.Default);

            // Code 1234 is the code the link expects, so the key sent with 0xD1 matches and token
            // AA 05 is granted.
            var granted = await access.AccessTask(1234, 3, null, link, CancellationToken.None).Start().ToTask();

            Assert.IsType<ElevateAccessChallengeResp>(granted);
            Assert.True(access.GetAuthentication(out var token));
            Assert.True(token.IsRequired && token.GetToken(out var bytes) && bytes.SequenceEqual(new byte[] { 0xAA, 0x05 }));

            // A wrong code: the held token is ended on the device, then the device refuses the key.
            var refused = await access.AccessTask(1, 3, null, link, CancellationToken.None).Start().ToTask();

            Assert.IsType<AccessDeviceErrorResp>(refused);
            // 0xD0 and 0xD1 for the first grant, 0xDD to end that token, then 0xD0 and 0xD1 again
            // with the wrong key.
            Assert.Equal(new[] { 0xD0, 0xD1, 0xDD, 0xD0, 0xD1 }, link.Sent);
            Assert.False(access.GetAuthentication(out _));

            // Access is gained again, and then a TerminatedConnectionResp on the response stream
            // drops the token.
            await access.AccessTask(1234, 3, null, link, CancellationToken.None).Start().ToTask();
            responses.OnNext(new TerminatedConnectionResp());
            Assert.False(access.GetAuthentication(out _));
        }

        /// <summary>
        /// Offers only GetAllMetadata, and the other two members throw, so the merge test passes
        /// only if Update reads nothing else.
        /// </summary>
        private class Reports : IMetadataProvider
        {
            private readonly IMetadata[] _reports;

            public Reports(params IMetadata[] reports) => _reports = reports;

            public IReadOnlyCollection<IMetadata> GetAllMetadata() => _reports;

            public T GetMetadata<T>(string id) where T : IMetadata => throw new NotSupportedException();

            public IReadOnlyCollection<T> GetMetadata<T>() where T : IMetadata => throw new NotSupportedException();
        }

        /// <summary>
        /// Answers access commands like a device of serial 123456 with access code 1234 and seed
        /// 01020304; the expected key is the one Ts200SecurityOrig gives for them.
        /// </summary>
        private class KeyCheckingLink : IDeviceLink
        {
            /// <summary>
            /// Command codes in the order they were received.
            /// </summary>
            public List<int> Sent { get; } = new List<int>();

            public int Id => 1;

            public int? AccessLevel => null;

            public Task<IResponse> ExecuteCommand(ICmd command) => ExecuteCommand(command, CancellationToken.None);

            public Task<IResponse> ExecuteCommand(ICmd command, CancellationToken cancelToken)
            {
                // Runs the command against a response stream that never answers and takes the
                // single frame it emits; none or more would throw.
                var frame = command.Execute(Observable.Never<IResponse>()).Single().cmdData;
                var request = new CborLib().Process(frame);
                var cmd = (uint)request["cmd"];
                Sent.Add((int)cmd);
                var reply = new Dictionary<string, object> { ["status"] = 0, ["cmd"] = cmd };
                if (cmd == 0xD0)
                {
                    // The request's id is echoed back.
                    reply["id"] = request["id"];
                    reply["data"] = new byte[] { 1, 2, 3, 4 };
                }
                else if (cmd == 0xD1)
                {
                    // Status is 0 only when the sent key equals this expected key, otherwise -6;
                    // the id, time and token fields are included either way.
                    var expected = Convert.FromHexString("5e9a7e68ba33fdc9042dfaa48cd2e9ca");
                    reply["status"] = ((byte[])request["key"]).SequenceEqual(expected) ? 0 : -6;
                    reply["id"] = request["id"];
                    reply["t"] = 60u;
                    reply["token"] = new byte[] { 0xAA, 0x05 };
                }

                // The reply goes through RespFactory, so DeviceAccess receives parsed response
                // types.
                return Task.FromResult(RespFactory.CreateCborResponse(reply));
            }
        }
    }
}
