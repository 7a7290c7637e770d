/*
 * Device error subclass for a busy device. The base gets device code -2, and Error reports
 * BusyDevice. Result lists cmd only when a command id exists.
 */
using System.Collections.Generic;
using System.Globalization;

namespace customizerDriversLib.Protocol.Responses.Errors.DeviceErrs
{
	public class BusyDeviceErrorResp : DeviceErrorResp
	{
		public BusyDeviceErrorResp(int? cmd, Dictionary<string, object> msg)
			: base(cmd, msg, -2)
		{
		}

		public override ResponseError Error => ResponseError.BusyDevice;
		public override string Result => $"{{\"error\": {Error.ToInt()}{(CmdId.HasValue ? ", \"cmd\": " + CmdId.Value.ToString(CultureInfo.InvariantCulture) : "")}}}";
	}
}
