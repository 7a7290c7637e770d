/*
 * Error response for a failed programming of a single DFU image. It keeps a specific
 * DfuImageProgramError and an optional causing response.
 */
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Errors;

namespace customizerDriversLib.Dfu.Responses
{
    public class DfuImageProgRespErr : IResponse
    {
        private readonly DfuImageProgramError _error;
        private readonly IResponse _innerError;

        public DfuImageProgRespErr(DfuImageProgramError error)
        {
            _error = error;
            _innerError = null;
        }
        /// <summary>
        /// The inner response is kept as given and is shown only in ToString and InnerError.
        /// </summary>
        public DfuImageProgRespErr(DfuImageProgramError error, IResponse innerError)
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
            // The code is fixed for this class; callers who need the precise cause read
            // ProgramError.
            get { return ResponseError.ProgramDfuImageFailed; }
        }

        public string Result
        {
            // The braces are escaped, so the output is a JSON object with one field, such as
            // {"error": 3} when ToInt returns 3.
            get { return string.Format("{{\"error\": {0}}}", Error.ToInt()); }
        }

        public override string ToString()
        {
            // The inner part is empty when there is no cause. Otherwise it adds ", <Inner Error:
            // ...>" before the closing bracket.
            string innerInfo = (_innerError == null) ? 
                string.Empty : 
                string.Format(", <Inner Error: {0}>", _innerError);

            return string.Format("{0} <Error: {1}{2}>", nameof(DfuImageProgRespErr), _error, innerInfo);
        }

        public DfuImageProgramError ProgramError
        {
            get { return _error; }
        }

        public IResponse InnerError
        {
            get { return _innerError; }
        }
    }
}
