/*
 * Decides whether a command may run over a given USB version and, when it may not, keeps an error
 * response for the caller. IsCompatible must be called before GetErrorResponse is read, because
 * the getter throws until a check has stored a result.
 */
using System;
using customizerDriversLib.Entry.Commands;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Errors;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Entry
{
    public class Compatibility
    {
        private readonly ICmd _cmd;
        private readonly Version _usbVersion;
        private RefParam<IResponse> _errorResp;

        public Compatibility(ICmd command, Version usbVersion)
        {
            _cmd = command;
            _usbVersion = usbVersion;
            _errorResp = new RefParam<IResponse>();
        }

        public bool IsCompatible()
        {
            var isCompat = true;
            // The stored result is reset on every call, so the getter always reflects the most
            // recent check. A compatible outcome stores a RefParam built from true and null.
            _errorResp = new RefParam<IResponse>(true, null);
            
            // version 2 compat
            if (_usbVersion == new Version(2, 0))
            {
                // Version equality compares every component, so only exactly 2.0 reaches this
                // test. For example, new Version(2, 0, 0) has Build 0 rather than -1, so it would
                // skip this block and count as compatible.
                if (_cmd is ReadRecoveryBootloaderCmd ||
                    _cmd is ReadNormalBootloaderCmd)
                {
                    isCompat = false;
                    _errorResp = new RefParam<IResponse>(new CmdNotSupportedErrorResp(_cmd, _usbVersion));
                }
            }
            return isCompat;
        }

        public IResponse GetErrorResponse
        {
            get
            {
                if (!_errorResp.HasValue)
                {
                    throw new InvalidOperationException(
                        $"The {nameof(IsCompatible)} method must be called before this method.");
                }

                return _errorResp.Value;
            }
        }
    }
}
