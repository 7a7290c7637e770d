/*
 * Wraps a CBOR message that did not match the expected response, keeping the optional command id
 * and the raw tree so ToString can print it.
 */
using System.Collections.Generic;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses.Errors.Debug
{
	public class DebugUnexpectedResponseErrorResp : IResponse
	{
		private readonly int? _cmd;
		private readonly Dictionary<string, object> _msg; 

		public DebugUnexpectedResponseErrorResp(int? cmd, Dictionary<string, object> msg)
		{
			_cmd = cmd;
			_msg = msg;
		}

		public ResponseType RType
		{
			get { return ResponseType.CBOR; }
		}

		public int? CmdId
		{
			get { return _cmd;  }
		}

		public ResponseError Error
		{
			get { return ResponseError.DebugUnexpectedResponse; }
		}

		public string Result
		{
			// Appends cmd only when an id was given. For example, cmd 5 adds "cmd": 5 after the
			// error code, while null leaves the field out.
			get { return $"{{\"error\": {Error.ToInt()}{(_cmd.HasValue ? ", \"cmd\": " + _cmd.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "")}}}"; }
		}

		public override string ToString()
		{
			return "DebugUnexpectedResponseErrorResp <raw: " + _msg.CborObjTreeToString() + ">"; 
		}
	}
}
