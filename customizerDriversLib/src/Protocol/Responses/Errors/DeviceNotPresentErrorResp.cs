/*
 * Stateless error response meaning the device is not present. It has no command id, and Result
 * holds only the error code.
 */
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses.Errors
{
	public class DeviceNotPresentErrorResp : IResponse
	{
		public DeviceNotPresentErrorResp() {}

		public ResponseType RType => ResponseType.error;

		public int? CmdId => null;

		public ResponseError Error => ResponseError.DeviceNotPresent;

		public string Result => $"{{\"error\": {Error.ToInt()}}}";
	}
}
