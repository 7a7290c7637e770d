/*
 * Error response for a CBOR message from the device that was judged invalid, keeping the raw tree
 * for ToString. It has no command id, and Result carries only the InvalidCborFromDevice code.
 */
using System.Collections.Generic;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses.Errors
{
	public class InvalidCborRxErrorResp : IResponse
	{
		public InvalidCborRxErrorResp(Dictionary<string, object> msg)
		{
			_msg = msg;
		}

		public ResponseType RType => ResponseType.CBOR;

		public string Result => $"{{\"error\": {Error.ToInt()}}}";

		public int? CmdId => null;

		public ResponseError Error => ResponseError.InvalidCborFromDevice;

		public override string ToString() => $"{nameof(InvalidCborRxErrorResp)}" + $"<raw: {_msg.CborObjTreeToString()}>";

		#region privates

		private readonly Dictionary<string, object> _msg;

		#endregion
	}
}
