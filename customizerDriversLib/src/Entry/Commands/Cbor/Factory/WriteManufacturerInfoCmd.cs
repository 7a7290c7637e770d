/*
 * Builds an authenticated CBOR request that carries only the manufacturer fields that were
 * supplied. The constructor validates and stores up to five optional values. Execute runs only
 * when its sequence is enumerated: it asks the current ISecurityAccess for a token, encodes the
 * set fields as an inner CBOR map, and wraps that map's bytes as a byte string under "data", next
 * to "cmd" and an optional "token". It yields one request, paired with the responses filtered for
 * CmdId. UpdateSecurity can swap the security source before enumeration, and SetResponse and
 * GetResult store and return the reply.
 */
using System;
using System.Collections.Generic;
using System.Formats.Cbor;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Errors;
using customizerDriversLib.Protocol.Responses.Errors.DeviceErrs;
using customizerDriversLib.Security;
using customizerDriversLib.Tasks;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Entry.Commands.Cbor.Factory
{
    public class WriteManufacturerInfoCmd : ICmd, ISecurityTokenReceiver
    {
        private readonly int? _pid;
        private readonly int? _brand;
        private readonly string? _config;
        private readonly string? _job;
        private readonly string? _sn;
        private ISecurityAccess _security;

        private IResponse? _msgResp;

        public WriteManufacturerInfoCmd(int pid)
            : this(null, null, null, pid, null)
        { }

        public WriteManufacturerInfoCmd(int? pid, int brand)
            : this(null, null, null, pid, brand)
        { }

        public WriteManufacturerInfoCmd(string? config, string? job, string? sn, int? pid, int? brand)
        {
            // Zero passes both checks and only negative pid or brand is rejected, so the later
            // (uint) casts keep the value unchanged.
            if (pid < 0)
                throw new ArgumentOutOfRangeException(nameof(pid), "Must be positive.");
            if (brand < 0)
                throw new ArgumentOutOfRangeException(nameof(brand), "Must be positive.");
            // A request with no field at all is refused here, so the inner map always holds
            // between one and five entries.
            if (brand is null && config is null && job is null && sn is null && pid is null)
                throw new ArgumentException("At least one argument must be non-null.");

            _brand = brand;
            _config = config;
            _job = job;
            _sn = sn;
            _pid = pid;
            // Starts with DefaultSecurityAccess. UpdateSecurity replaces it, and whichever source
            // is in place when Execute is enumerated is the one used.
            _security = new DefaultSecurityAccess();
        }

        public DeviceMode Mode => DeviceMode.CBOR;

        public int CmdId => (int)CmdMap.ProgrammingMode;

        public IEnumerable<(byte[] cmdData, IObservable<IResponse> response)> Execute(IObservable<IResponse> deviceObs)
        {
            // If authentication fails, nothing is yielded and the result is preset to an
            // AuthenticationErrorResp, so GetResult reports NotAuthenticated without any request
            // being produced.
            if (!_security.GetAuthentication(out ISecurityToken? token))
            {
                _msgResp = new AuthenticationErrorResp(CmdId, ResponseError.NotAuthenticated);
            }
            else
            {
                // This count must equal the number of pairs written below, because CborWriter
                // throws at WriteEndMap when a definite-length map closes with a different count.
                // For example, pid 7 plus sn gives 2, and the inner map encodes "pid" then "sn".
                int numItems = 0;
                if (_brand is not null) numItems++;
                if (_pid is not null) numItems++;
                if (_config is not null) numItems++;
                if (_job is not null) numItems++;
                if (_sn is not null) numItems++;

                var dataWriter = new CborWriter(conformanceMode: CborConformanceMode.Strict);
                dataWriter.WriteStartMap(numItems);
                if (_pid is not null)
                {
                    dataWriter.WriteTextString("pid");
                    dataWriter.WriteUInt32((uint)_pid);
                }
                if (_brand is not null)
                {
                    dataWriter.WriteTextString("brand");
                    dataWriter.WriteUInt32((uint)_brand);
                }
                if (_config is not null)
                {
                    dataWriter.WriteTextString("config");
                    dataWriter.WriteTextString(_config);
                }
                if (_job is not null)
                {
                    dataWriter.WriteTextString("job");
                    dataWriter.WriteTextString(_job);
                }
                if (_sn is not null)
                {
                    dataWriter.WriteTextString("sn");
                    dataWriter.WriteTextString(_sn);
                }
                dataWriter.WriteEndMap();
                byte[] data = dataWriter.Encode();

                // The declared size counts "token" only when IsRequired is true. It matches the
                // pairs written below as long as GetToken yields a token exactly when one is
                // required.
                int items = token.IsRequired ? 3 : 2;
                var writer = new CborWriter();
                writer.WriteStartMap(items);

                writer.WriteTextString("cmd");
                writer.WriteUInt32((uint)CmdId);

                // Each token byte goes out as its own CBOR unsigned integer inside an array rather
                // than as a byte string. For example, bytes 5 and 128 become the array [5, 128].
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

                writer.WriteTextString("data");
                // The inner map is embedded as opaque bytes, so it reaches the device as a nested
                // encoded document, not as a CBOR map value.
                writer.WriteByteString(data);

                writer.WriteEndMap();
                byte[] cbor = writer.Encode();
                _ = StrUtil.ByteArrayToString(cbor);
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

        public void UpdateSecurity(ISecurityAccess auth)
        {
            _security = auth;
        }
    }
}
