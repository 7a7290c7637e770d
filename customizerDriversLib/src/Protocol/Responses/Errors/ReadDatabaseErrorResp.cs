/*
 * Error response reporting ReadDatabaseFormat, with CmdId taken from CmdMap.ReadData and the raw
 * CBOR message kept for ToString. Result is fixed JSON holding the error code and a literal cmd
 * value of 0, built without reading CmdId.
 */
using System.Collections.Generic;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses.Errors
{
	public class ReadDatabaseErrorResp : IResponse
	{
		public ReadDatabaseErrorResp(Dictionary<string, object> msg)
		{
			_msg = msg;
		}

		public ResponseType RType => ResponseType.CBOR;

		public int? CmdId => (int)CmdMap.ReadData;

		public ResponseError Error => ResponseError.ReadDatabaseFormat;

		public string Result => $"{{\"error\": {Error.ToInt()}, \"cmd\": 0}}";

		public override string ToString() => $"{nameof(ReadDatabaseErrorResp)} <cmd = {CmdId.Value}, {_msg.CborObjTreeToString()}>";

		#region privates

		readonly Dictionary<string, object> _msg;

		#endregion

	}
}
