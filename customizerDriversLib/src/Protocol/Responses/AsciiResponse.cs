/*
 * Wraps a text reply from the device in ASCII mode. It exposes the same string as both Result and
 * Message, carries no command id and always reports NoError.
 */
using customizerDriversLib.Protocol.Responses.Errors;

namespace customizerDriversLib.Protocol.Responses
{
    public class AsciiResponse : IResponse
    {
        private readonly string _msg;

        public AsciiResponse(string msg)
        {
            _msg = msg;
        }
        public ResponseType RType => ResponseType.ASCII;
        public string Result => _msg;
        public string Message => _msg;
        /// <summary>
        /// ASCII replies carry no command number, so CmdId is always null.
        /// </summary>
        public int? CmdId => null;
        public ResponseError Error => ResponseError.NoError;

        public override string ToString()
        {
            return $"AsciiResponse <{_msg}>";
        }
    }
}
