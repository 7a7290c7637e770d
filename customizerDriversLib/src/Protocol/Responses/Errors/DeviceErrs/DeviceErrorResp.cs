/*
 * Shared base for device-reported errors. It stores an optional command id, the raw CBOR message
 * and a numeric device code, and reports RType CBOR. Subclasses fix the code through the internal
 * constructor and must override Error and Result, because the base versions throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses.Errors.DeviceErrs
{
	public abstract class DeviceErrorResp : IResponse
	{
		internal DeviceErrorResp(int? cmd, Dictionary<string, object> msg, int deviceErrorCode)
		{
			_cmd = cmd;
			_msg = msg;
			_deviceErrorCode = deviceErrorCode;
		}

		public int DeviceErrorCode => _deviceErrorCode;

		public ResponseType RType => ResponseType.CBOR;
		public int? CmdId => _cmd;
		public virtual ResponseError Error => throw new NotSupportedException();
		public virtual string Result => throw new NotSupportedException();

		public override string ToString()
		{
			var name = GetType().Name;

			// Formats the id with the current culture, or writes n/a when it is null. The verbatim
			// string keeps its embedded line break and indentation.
			return $@"{name} <cmd = {(_cmd.HasValue ? _cmd.Value.ToString(CultureInfo.CurrentCulture) : "n/a")},
                        errCode = {_deviceErrorCode}, {_msg.CborObjTreeToString()}>";
		}

		#region privates

		private readonly int? _cmd;
		private readonly Dictionary<string, object> _msg;
		private readonly int _deviceErrorCode;
		#endregion
	}
}
