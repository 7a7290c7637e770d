using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Errors;

namespace customizerDriversLib.Responses
{
    /// <summary>
    /// Returned when the caller's token was cancelled before the command ran.
    /// </summary>
    public class UserCanceledErrResp : IResponse
    {
        public ResponseType RType => ResponseType.error;

        public string Result => $"{{\"error\": {Error.ToInt()}}}";

        public int? CmdId => null;

        public ResponseError Error => ResponseError.UserCanceled;

        public override string ToString() => $"{nameof(UserCanceledErrResp)}";
    }
}
