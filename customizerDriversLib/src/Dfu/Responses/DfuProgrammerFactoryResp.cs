/*
 * Successful result of creating a programmer. It wraps the DfuProgrammer that was made and reports
 * no error.
 */
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Errors;

namespace customizerDriversLib.Dfu.Responses
{
    public class DfuProgrammerFactoryResp : IResponse
    {
        private readonly DfuProgrammer _programmer;

        public DfuProgrammerFactoryResp(DfuProgrammer programmer)
        {
            _programmer = programmer;
        }

        public ResponseType RType
        {
            // Marks the response as NonDevice, not error, so callers handle it as a success that
            // did not come from a device command.
            get { return ResponseType.NonDevice; }
        }

        public int? CmdId
        {
            get { return null; }
        }

        public ResponseError Error
        {
            // NoError makes Result serialize the no-error code in the same {"error": n} form as
            // the error responses.
            get { return ResponseError.NoError; }
        }

        public string Result
        {
            get { return string.Format("{{\"error\": {0}}}", Error.ToInt()); }
        }

        public DfuProgrammer Programmer
        {
            get { return _programmer; }
        }

        public override string ToString()
        {
            return string.Format("{0} <Programmer: {1}>", nameof(DfuProgrammerFactoryResp), _programmer);
        }
    }
}
