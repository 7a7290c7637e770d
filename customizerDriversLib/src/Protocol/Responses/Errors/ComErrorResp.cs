/*
 * Stateless error response for lost communications, with no command id. Result is a JSON object
 * that holds only the integer code for NoComms.
 */
using customizerDriversLib.Utility;


namespace customizerDriversLib.Protocol.Responses.Errors
{
	public class ComErrorResp : IResponse
	{
		public ComErrorResp() {}

		public ResponseType RType { get => ResponseType.error; }

		public int? CmdId => null;

		public ResponseError Error => ResponseError.NoComms;

		public string Result => $"{{\"error\": {Error.ToInt()}}}";

		public override string ToString() => $"{nameof(ComErrorResp)}";
	}
}
