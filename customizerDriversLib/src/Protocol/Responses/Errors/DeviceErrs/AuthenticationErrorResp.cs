/*
 * Error response for authentication, carrying an error value chosen by the caller and a required
 * command id. Because the id is a non-nullable Int32, Result always includes cmd, unlike the
 * device error classes.
 */
using System;

namespace customizerDriversLib.Protocol.Responses.Errors.DeviceErrs
{
	public class AuthenticationErrorResp : IResponse
	{
		public AuthenticationErrorResp(Int32 cmd, ResponseError error)
		{
			_cmd = cmd;
			_error = error;
		}

		public ResponseType RType => ResponseType.CBOR;
		public int? CmdId => _cmd;
		public ResponseError Error => _error;
		public string Result => $"{{\"error\": {_error.ToInt()}, \"cmd\": {_cmd}}}";

		public override string ToString() => $"{nameof(AuthenticationErrorResp)} <error: {_error}, cmd: {_cmd}>";

		#region private

		private readonly ResponseError _error;
		private readonly Int32 _cmd;

		#endregion
	}
}
