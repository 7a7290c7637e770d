/*
 * Stateless error response meaning the DFU device could not be put back into normal mode. It
 * always reports the same fixed error code.
 */
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Errors;

namespace customizerDriversLib.Dfu.Responses
{
    public class PutDfuDeviceInNormalModeErr : IResponse
    {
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
            get { return ResponseError.PutDfuDeviceInNormalModeFailed; }
        }

        public string Result
        {
            // The braces are escaped, so this produces an object of the form {"error": n}.
            get { return string.Format("{{\"error\": {0}}}", Error.ToInt()); }
        }

        public override string ToString()
        {
            return nameof(PutDfuDeviceInNormalModeErr);
        }
    }
}
