/*
 * Error response reporting that the device programmer failed. It carries a programmer-specific
 * error code and, optionally, the response that caused it.
 */
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Errors;

namespace customizerDriversLib.Dfu.Responses
{
    public class DeviceProgrammerErrResp : IResponse
    {
        private readonly DeviceProgrammerError _error;
        private readonly IResponse _innerError;

        /// <summary>
        /// With no inner response, ToString leaves out the inner-error part.
        /// </summary>
        public DeviceProgrammerErrResp(DeviceProgrammerError error)
        {
            _error = error;
            _innerError = null;
        }
        public DeviceProgrammerErrResp(DeviceProgrammerError error, IResponse innerError)
        {
            _error = error;
            _innerError = innerError;
        }

        public ResponseType RType
        {
            get { return ResponseType.error; }
        }

        public int? CmdId
        {
            get { return null; }
        }

        public ResponseError Error
        {
            // Always the same code; the detailed reason is available only through ProgrammerError.
            get { return ResponseError.DeviceProgrammerFailed; }
        }

        public string Result
        {
            // Doubled braces are literal braces in string.Format, so a code whose ToInt gives 7
            // yields {"error": 7}.
            get { return string.Format("{{\"error\": {0}}}", Error.ToInt()); }
        }

        public override string ToString()
        {
            // Nested responses are printed through their own ToString, so a chain of inner errors
            // shows up as nested brackets.
            string innerInfo = (_innerError == null) ? 
                string.Empty : 
                string.Format(", <Inner Error: {0}>", _innerError);
               
            return string.Format("{0} <ProgrammerError: {1}{2}>", nameof(DeviceProgrammerErrResp), _error, innerInfo);
        }

        public DeviceProgrammerError ProgrammerError
        {
            get { return _error; }
        }

        public IResponse InnerError
        {
            get { return _innerError; }
        }
    }
}
