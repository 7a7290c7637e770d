using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Errors;

namespace customizerDriversLib.Responses
{
    /// <summary>
    /// Success of work done on the host side, such as programming a DFU device.
    /// </summary>
    public class NoErrorResp : IResponse
    {
        public ResponseType RType => ResponseType.NonDevice;

        public string Result => $"{{\"error\": {Error.ToInt()}}}";

        public int? CmdId => null;

        public ResponseError Error => ResponseError.NoError;

        public override string ToString() => $"{nameof(NoErrorResp)}";
    }
}
