/*
 * Stateless error response for a timeout, with no command id. Result is a JSON object containing
 * only the Timeout error code.
 */
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses.Errors
{
	public class TimeoutResp : IResponse
	{
		public TimeoutResp() {}

		public ResponseType RType => ResponseType.error;

		public string Result => $"{{\"error\": {Error.ToInt()}}}";

		public int? CmdId => null;

		public ResponseError Error => ResponseError.Timeout;

		public override string ToString() => $"{nameof(TimeoutResp)}";
	}
}
