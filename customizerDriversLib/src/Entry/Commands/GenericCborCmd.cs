/*
 * Sends caller-supplied CBOR for an arbitrary command id and adds the security token to it when
 * one is available. The bytes come from the constructor, either as given or converted from a
 * string by StrUtil.StringToByteArray. Execute runs when its sequence is enumerated: it checks
 * authentication, extends the top-level map with a "token" entry, and yields the result paired
 * with responses filtered for the given id. UpdateSecurity swaps the security source, and
 * SetResponse and GetResult hold the reply.
 */
using customizerDriversLib.Utility;
using System.Collections.Generic;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Errors;
using customizerDriversLib.Protocol.Responses.Errors.DeviceErrs;
using customizerDriversLib.Tasks;
using customizerDriversLib.Security;
using System;
using System.Formats.Cbor;

namespace customizerDriversLib.Entry.Commands
{
    public class GenericCborCmd : ICmd, ISecurityTokenReceiver
    {
        /// <summary>
        /// Not readonly because Execute replaces it with the extended buffer. Execute also
        /// overwrites its first byte, so an array passed to the byte[] constructor is itself
        /// modified.
        /// </summary>
        private byte[] _data;
        private readonly int _cmd;
        private ISecurityAccess _security;

        private IResponse? _msgResp;

        public GenericCborCmd(int command, byte[] cbor)
        {
            _cmd = command;
            _data = cbor;
            _security = new DefaultSecurityAccess();
        }

        public GenericCborCmd(int command, string cbor)
        {
            _cmd = command;
            _data = StrUtil.StringToByteArray(cbor);
            _security = new DefaultSecurityAccess();
        }

        public DeviceMode Mode => DeviceMode.CBOR;

        public int CmdId => _cmd;

        public IEnumerable<(byte[] cmdData, IObservable<IResponse> response)> Execute(IObservable<IResponse> deviceObs)
        {
            if (!_security.GetAuthentication(out ISecurityToken? token))
            {
                // Without authentication nothing is yielded and GetResult returns an
                // AuthenticationErrorResp.
                _msgResp = new AuthenticationErrorResp(CmdId, ResponseError.NotAuthenticated);
            }
            else
            {
                if (token.GetToken(out byte[]? tok))
                {
                    // Add token to CBOR
                    int? mapSize = new CborReader(_data).ReadStartMap();
                    // The buffer must begin with a map for ReadStartMap to succeed. An
                    // indefinite-length map reports no count, so it is sent without a token.
                    if (mapSize.HasValue)
                    {
                        // The header byte is patched in place, which works only while the count
                        // fits in the initial byte (up to 23 entries). Maps with 23 or more entries
                        // are sent without a token.
                        if (mapSize.Value < 23) // Make room for "token" key in map
                        {
                            // Worked example: a two-entry map starts with header 0xA2, which
                            // becomes 0xA3. The "token" key and its array are then appended after
                            // the existing entries as the third pair. This relies on the map
                            // ending where the buffer ends.
                            _data[0] = (byte)(0xA0 + mapSize.Value + 1);   // Increment map value by 1
                            // allowMultipleRootLevelValues lets the key and the array be encoded
                            // as two separate top-level items, which together form the new pair
                            // once appended.
                            var tokenWriter = new CborWriter(allowMultipleRootLevelValues: true);
                            tokenWriter.WriteTextString("token");
                            tokenWriter.WriteStartArray(tok.Length);
                            foreach (byte b in tok)
                            {
                                tokenWriter.WriteUInt32(b);
                            }
                            tokenWriter.WriteEndArray();
                            _data = BufferUtil.Combine(_data, tokenWriter.Encode());
                        }
                    }
                }

                // Get response
                yield return ( _data, CmdRespFilter.Create(deviceObs, CmdId) );
            }
        }

        public void SetResponse(IResponse response)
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
