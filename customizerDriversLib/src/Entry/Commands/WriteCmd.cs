/*
 * Turns a JSON list of id/value records into an authenticated CBOR write request. The JSON is
 * parsed only when Execute's sequence is enumerated. CreateCborMaps reads each record of "data",
 * chooses an encoding by the JSON kind of "v", and gets one small map per record from
 * CreateCborHelper through the typed CreateCborFor helpers. Execute places those maps in a "data"
 * array beside "cmd" and an optional "token" and yields one request filtered for CmdMap.SetData.
 * UpdateSecurity swaps the security source, and SetResponse and GetResult hold the reply.
 */
using System;
using System.Collections.Generic;
using System.Formats.Cbor;
using System.Text.Json;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Errors;
using customizerDriversLib.Protocol.Responses.Errors.DeviceErrs;
using customizerDriversLib.Security;
using customizerDriversLib.Tasks;

namespace customizerDriversLib.Entry.Commands
{
    public class WriteCmd : ICmd, ISecurityTokenReceiver
    {
        private readonly string _json;
        private ISecurityAccess _security;

        private IResponse? _msgResp;

        public WriteCmd(string json)
        {
            _json = json;
            _security = new DefaultSecurityAccess();
        }

        public DeviceMode Mode => DeviceMode.CBOR;

        public int CmdId => (int)CmdMap.SetData;

        public IEnumerable<(byte[] cmdData, IObservable<IResponse> response)> Execute(IObservable<IResponse> deviceObs)
        {
            if (!_security.GetAuthentication(out ISecurityToken? token))
            {
                // Without authentication nothing is yielded and the result is preset to an
                // AuthenticationErrorResp.
                _msgResp = new AuthenticationErrorResp(CmdId, ResponseError.NotAuthenticated);
            }
            else
            {
                // In Ctap2Canonical mode the writer emits map keys in canonical order, so the
                // order of the writes below need not match the encoded bytes.
                var writer = new CborWriter(conformanceMode: CborConformanceMode.Ctap2Canonical);
                // Counts "token" only when IsRequired is true. This must equal the pairs written,
                // or WriteEndMap throws.
                int items = token.IsRequired ? 3 : 2;
                writer.WriteStartMap(items);

                writer.WriteTextString("cmd");
                writer.WriteUInt32((uint)CmdId);

                if (token.GetToken(out byte[]? toks))
                {
                    writer.WriteTextString("token");
                    writer.WriteStartArray(toks.Length);
                    foreach (byte tok in toks)
                    {
                        writer.WriteUInt32(tok);
                    }
                    writer.WriteEndArray();
                }

                // The array length comes from the list itself, so records dropped by
                // CreateCborMaps do not unbalance the declared count.
                List<byte[]> cborOfValues = CreateCborMaps();
                writer.WriteTextString("data");
                writer.WriteStartArray(cborOfValues.Count);
                foreach (byte[] v in cborOfValues)
                {
                    writer.WriteEncodedValue(v);
                }
                writer.WriteEndArray();

                writer.WriteEndMap();

                byte[] cbor = writer.Encode();
                yield return ( cbor, CmdRespFilter.Create(deviceObs, CmdId) );
            }
        }

        public void SetResponse(IResponse? response)
        {
            _msgResp = response ?? throw new ArgumentNullException(nameof(response));
        }

        public IResponse? GetResult()
        {
            return _msgResp;
        }

        /// <summary>
        /// Every record in the "data" array must have "id" and "v", and "t" and "p" are optional. A
        /// missing required key throws KeyNotFoundException, and an unsupported kind of "v" throws
        /// ArgumentException. Either stops the whole request.
        /// </summary>
        private List<byte[]> CreateCborMaps()
        {
            using JsonDocument doc = JsonDocument.Parse(_json);
            var list = new List<byte[]>();
            var valsEle = doc.RootElement.GetProperty("data");
            foreach (JsonElement val in valsEle.EnumerateArray())
            {
                JsonElement idEle = val.GetProperty("id");
                int id = idEle.GetInt32();

                int? t = null;
                if (val.TryGetProperty("t", out JsonElement tEle))
                    t = tEle.GetInt32();

                int? p = null;
                if (val.TryGetProperty("p", out JsonElement pEle))
                    p = pEle.GetInt32();

                JsonElement valE = val.GetProperty("v");
                switch (valE.ValueKind)
                {
                    case JsonValueKind.Number:
                        byte[] cborMap;
                        try
                        {
                            // GetInt64 throws FormatException for a fractional number or one
                            // beyond Int64, and that sends it to the floating-point branch below.
                            // For example, 2.5 and 1e20 both end up as floats.
                            long num = valE.GetInt64();

                            // Restrict integers to 32-bits.
                            if (num > UInt32.MaxValue)
                            {
                                num = UInt32.MaxValue; // Write as max 32-bit unsigned int
                            }
                            else if (num < Int32.MinValue)
                            {
                                num = Int32.MinValue; // Write as min 32-bit signed int
                            }

                            // Zero and positive values go out through WriteUInt32, and negatives
                            // through WriteInt32 as CBOR negative integers.
                            if (num >= 0)
                            {
                                cborMap = CreateCborForPositiveInt(id, t, p, Convert.ToUInt32(num));
                            }
                            else
                            {
                                cborMap = CreateCborForNegativeInt(id, t, p, Convert.ToInt32(num));
                            }

                            list.Add(cborMap);
                        }
                        catch (FormatException)
                        {
                            // The double is narrowed to a single-precision float in
                            // CreateCborForDouble, so digits beyond float precision are lost.
                            double dbl = valE.GetDouble();
                            cborMap = CreateCborForDouble(id, t, p, dbl);
                            list.Add(cborMap);
                        }
                        break;

                    case JsonValueKind.String:
                        cborMap = CreateCborForString(id, t, p, valE.GetString()!);
                        list.Add(cborMap);
                        break;

                    case JsonValueKind.Array:
                        // The helper returns true on failure, so only arrays whose every element
                        // fits a byte are encoded, as a CBOR byte string. For example, [1, 2, 255]
                        // is encoded, while [1, 300] produces no record at all and the rest of the
                        // request still goes out.
                        if (!GetByteArrayFromJsonArray(valE, out byte[] bytes))
                        {
                            cborMap = CreateCborForByteArray(id, t, p, bytes);
                            list.Add(cborMap);
                        }
                        break;

                    default:
                        // Reached for objects, true, false and null values of "v".
                        throw new ArgumentException("Json contains unknown data type");
                }
            }
            return list;
        }

        /// <summary>
        /// Returns an error flag, not success: false means every element was stored. TryGetByte
        /// returns false for numbers outside 0 to 255 or with a fraction, and throws for elements
        /// that are not numbers.
        /// </summary>
        private static bool GetByteArrayFromJsonArray(JsonElement element, out byte[] data)
        {
            var error = false;
            data = new byte[element.GetArrayLength()];

            int ndx = 0;
            foreach (var value in element.EnumerateArray())
            {
                if (value.TryGetByte(out var t))
                {
                    data[ndx] = t;
                }
                else
                {
                    error = true;
                    break;
                }
                ndx++;
            }
            return error;
        }

        private static byte[] CreateCborForPositiveInt(int id, int? t, int? p, UInt32 num)
        {
            return CreateCborHelper(id, t, p, (w) => { w.WriteUInt32(num); });
        }

        private static byte[] CreateCborForNegativeInt(int id, int? t, int? p, Int32 num)
        {
            return CreateCborHelper(id, t, p, (w) => { w.WriteInt32(num); });
        }

        private static byte[] CreateCborForDouble(int id, int? t, int? p, double num)
        {
            float numf = Convert.ToSingle(num);
            var cbor = CreateCborHelper(id, t, p, (w) => { w.WriteSingle(numf); });
            _= Utility.StrUtil.ByteArrayToString(cbor);
            return cbor;
        }

        private static byte[] CreateCborForString(int id, int? t, int? p, string str)
        {
            return CreateCborHelper(id, t, p, (w) => { w.WriteTextString(str); });
        }

        private static byte[] CreateCborForByteArray(int id, int? t, int? p, byte[] byteArray)
        {
            return CreateCborHelper(id, t, p, (w) => { w.WriteByteString(byteArray); });
        }

        /// <summary>
        /// Builds one record map of two to four entries: "id" and "v" always, "t" and "p" when
        /// present. For example, a record with "t" but no "p" gives a map of 3. valueAction must
        /// write exactly one CBOR value, or the map count no longer matches.
        /// </summary>
        private static byte[] CreateCborHelper(int id, int? t, int? p, Action<CborWriter> valueAction)
        {
            var writer = new CborWriter(conformanceMode: CborConformanceMode.Ctap2Canonical);
            writer.WriteStartMap(2 + (t != null ? 1 : 0) + (p != null ? 1 : 0));

            // id
            writer.WriteTextString("id");
            writer.WriteUInt32((uint)id);

            // v
            writer.WriteTextString("v");
            valueAction(writer);

            // t
            if (t != null)
            {
                writer.WriteTextString("t");
                writer.WriteUInt32((uint)t);
            }

            // p
            if (p != null)
            {
                writer.WriteTextString("p");
                writer.WriteUInt32((uint)p);
            }

            writer.WriteEndMap();
            return writer.Encode();
        }

        public void UpdateSecurity(ISecurityAccess auth)
        {
            _security = auth;
        }
    }
}
