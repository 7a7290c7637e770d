/*
 * Device error subclass for a command the device has not implemented, using device code -7. Result
 * is the error code plus cmd when a command id is present.
 */
using System.Collections.Generic;
using System.Globalization;

namespace customizerDriversLib.Protocol.Responses.Errors.DeviceErrs
{
	public class CmdNotImplDeviceErrorResp : DeviceErrorResp
	{
		public CmdNotImplDeviceErrorResp(int? cmd, Dictionary<string, object> msg)
			: base(cmd, msg, -7)
		{
		}

		public override ResponseError Error => ResponseError.CommandNotImplementedDevice;
		public override string Result => $"{{\"error\": {Error.ToInt()}{(CmdId.HasValue ? ", \"cmd\": " + CmdId.Value.ToString(CultureInfo.InvariantCulture) : "")}}}";
	}
}
