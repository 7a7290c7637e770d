/*
 * Error response for an unrecognized CBOR message from the device, keeping its command id and raw
 * tree. Because the id is a non-nullable int, Result always includes cmd, and ToString prints the
 * tree.
 */
using System.Collections.Generic;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses.Errors
{
	public class UnknownCborErrorResp : IResponse
	{
		public UnknownCborErrorResp(int cmd, Dictionary<string, object> msg)
		{
			_cmd = cmd;
			_msg = msg;
		}

		public ResponseType RType => ResponseType.CBOR;

		public string Result => $"{{\"error\": {Error.ToInt()}, \"cmd\": {_cmd}}}";

		public int? CmdId => _cmd;

		public ResponseError Error => ResponseError.UnknownCborFromDevice;

		public override string ToString() => $"{nameof(UnknownCborErrorResp)}: < cmd = {_cmd}, {_msg.CborObjTreeToString()}>";

		#region privates

		readonly int _cmd;
		readonly Dictionary<string, object> _msg;

		#endregion

	}
}
