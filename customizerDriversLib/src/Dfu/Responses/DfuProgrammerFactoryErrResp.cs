/*
 * Stateless error response meaning no DFU device was found when creating a programmer. Every
 * instance reports the same fixed code and text.
 */
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Errors;

namespace customizerDriversLib.Dfu.Responses
{
    public class DfuProgrammerFactoryErrResp : IResponse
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
            get { return ResponseError.DfuDeviceNotFound; }
        }

        public string Result
        {
            // The braces are escaped, so this produces an object of the form {"error": n}.
            get { return string.Format("{{\"error\": {0}}}", Error.ToInt()); }
        }

        public override string ToString()
        {
            return nameof(DfuProgrammerFactoryErrResp);
        }
    }
}
