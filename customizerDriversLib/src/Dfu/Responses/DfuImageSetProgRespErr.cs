/*
 * Error response for a failed programming of a whole DFU image set. It records the set-level
 * error, the image type that was being handled, and an optional causing response.
 */
using customizerDriversLib.Entry.Metadata;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Errors;

namespace customizerDriversLib.Dfu.Responses
{
    public class DfuImageSetProgRespErr : IResponse
    {
        private readonly DfuImageSetProgramError _error;
        /// <summary>
        /// Names the image within the set that the failure applies to; ToString and ImageType
        /// report it.
        /// </summary>
        private readonly DfuImageType _imageType;
        private readonly IResponse _innerError;

        public DfuImageSetProgRespErr(DfuImageSetProgramError error, DfuImageType imageType)
        {
            _error = error;
            _imageType = imageType;
            _innerError = null;
        }
        /// <summary>
        /// Use this overload to pass on the lower-level response, such as an image-programming
        /// error, so the chain is kept.
        /// </summary>
        public DfuImageSetProgRespErr(DfuImageSetProgramError error, DfuImageType imageType, IResponse innerError)
        {
            _error = error;
            _imageType = imageType;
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
            // The top-level code is always the same. The error and the image type separate one
            // failure from another.
            get { return ResponseError.ProgramDfuImageSetFailed; }
        }

        public string Result
        {
            get { return string.Format("{{\"error\": {0}}}", Error.ToInt()); }
        }

        public override string ToString()
        {
            string innerInfo = (_innerError == null) ? 
                string.Empty : 
                string.Format(", <Inner Error: {0}>", _innerError);

            // The format puts the image type before the optional inner part, for example
            // "DfuImageSetProgRespErr <ProgramError: X, ImageType: Y>" when there is no cause.
            return string.Format("{0} <ProgramError: {1}, ImageType: {2}{3}>", nameof(DfuImageSetProgRespErr), _error, _imageType, innerInfo);
        }

        public DfuImageSetProgramError ProgramError
        {
            get { return _error; }
        }

        public DfuImageType ImageType
        {
            get { return _imageType; }
        }

        public IResponse InnerError
        {
            get { return _innerError; }
        }
    }
}
