/*
 * Carries an exception thrown while processing a received CBOR message tree, together with that
 * tree, as a debug response. RType is CBOR even though the response reports an error. Result holds
 * only the crash code, and the tree and exception are reachable only through ToString and
 * Exception.
 */
using System;
using System.Collections.Generic;
using customizerDriversLib.Protocol.Responses.Cbor;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses.Errors.Debug
{
	public class DebugProcessCborTreeCrash : IResponse
	{
		public DebugProcessCborTreeCrash(Dictionary<string, object> msg, Exception e)
		{
			_msg = msg;
			_e = e;
		}

		public int? CmdId => null;

		public ResponseType RType => ResponseType.CBOR;

		public Exception Exception => _e;

		public ResponseError Error => ResponseError.DebugCrashProccessingCborTree;

		public string Result	=>  $"{{\"error\": {Error.ToInt()}}}";

		public override string ToString() => $"{nameof(DebugProcessCborTreeCrash)} <CBOR: {_msg.CborObjTreeToString()}, e: {_e}>";

		private readonly Dictionary<string, object> _msg;
		private readonly Exception _e;
	}
}
