/*
 * Builds the request for command 0x98 only after its security provider reports authentication.
 * Without authentication, Execute yields nothing and stores an AuthenticationErrorResp as the
 * result instead. With authentication, the map holds cmd, an optional token array and a type value
 * of 1. UpdateSecurity swaps the provider, and the swap only affects enumerations that start after
 * it.
 */
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Errors;
using customizerDriversLib.Protocol.Responses.Errors.DeviceErrs;
using customizerDriversLib.Security;
using customizerDriversLib.Tasks;
using System;
using System.Collections.Generic;
using System.Formats.Cbor;
using System.Reactive.Linq;

namespace customizerDriversLib.Entry.Commands
{
    public class EnterDfuCmd : ICmd, ISecurityTokenReceiver
    {
        public EnterDfuCmd()
        {
            _security = new DefaultSecurityAccess();
        }

        public DeviceMode Mode => DeviceMode.CBOR;
        public int CmdId => 0x98;

        public IEnumerable<(byte[] cmdData, IObservable<IResponse> response)> Execute(IObservable<IResponse> deviceObs)
        {
            // Execute is an iterator, so this check runs when the sequence is first enumerated,
            // not when Execute is called.
            if (!_security.GetAuthentication(out var token))
            {
                _msgResp = new AuthenticationErrorResp(CmdId, ResponseError.NotAuthenticated);
            }
            else
            {
                // mapSize counts the token entry only when IsRequired is true, so GetToken must
                // return true in exactly that case for the pair count to match the strict writer's
                // expectation.
                int mapSize = token.IsRequired ? 3 : 2;

                var writer = new CborWriter(conformanceMode: CborConformanceMode.Strict);
                writer.WriteStartMap(mapSize);
                writer.WriteTextString("cmd");
                writer.WriteUInt32((uint)CmdId);
                if (token.GetToken(out var tokenBuf))
                {
                    writer.WriteTextString("token");
                    // Each token byte is written as a separate unsigned integer inside an array,
                    // not as a CBOR byte string.
                    writer.WriteStartArray(tokenBuf!.Length);
                    foreach (byte b in tokenBuf)
                    {
                        writer.WriteUInt32(b);
                    }
                    writer.WriteEndArray();
                }
                writer.WriteTextString("type");
                writer.WriteUInt32(0x01);
                writer.WriteEndMap();

                var buffer = writer.Encode();

                // This filter matches CmdId only, unlike CmdRespFilter, so detach or terminate
                // notices are not part of this stream.
                yield return (buffer, deviceObs.Where(r => r.CmdId == CmdId));
            }
        }

        public void SetResponse(IResponse response) => _msgResp = response ?? throw new ArgumentNullException(nameof(response));

        public IResponse? GetResult() => _msgResp;

        private ISecurityAccess _security;
        private IResponse? _msgResp;

        public void UpdateSecurity(ISecurityAccess auth) =>_security = auth;
    }
}
