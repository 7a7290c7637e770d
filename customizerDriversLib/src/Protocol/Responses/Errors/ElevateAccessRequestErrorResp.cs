/*
 * Error response reporting ElevateAccessRequestFormat, with the command id fixed at 208. It keeps
 * the raw CBOR message for ToString. Result always contains the error code and cmd 208.
 */
using System.Collections.Generic;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses.Errors
{
	public class ElevateAccessRequestErrorResp : IResponse
	{
		public ElevateAccessRequestErrorResp(Dictionary<string, object> msg)
		{
			_msg = msg;
		}

		public ResponseType RType => ResponseType.CBOR;

		public int? CmdId => 208;

		public ResponseError Error => ResponseError.ElevateAccessRequestFormat;

		public string Result => $"{{\"error\": {Error.ToInt()}, \"cmd\": {CmdId.Value}}}";

		public override string ToString() => $"{nameof(ElevateAccessRequestErrorResp)} <cmd = {CmdId.Value}, {_msg.CborObjTreeToString()}>";

		#region privates

		private readonly Dictionary<string, object> _msg;

		#endregion

	}
}
