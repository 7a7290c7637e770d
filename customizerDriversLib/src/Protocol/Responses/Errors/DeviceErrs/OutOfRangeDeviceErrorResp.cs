/*
 * Device error subclass for an out-of-range reply with device code -5. Error is OutOfRangeDevice,
 * and Result adds cmd only when a command id is present.
 */
using System.Collections.Generic;
using System.Globalization;

namespace customizerDriversLib.Protocol.Responses.Errors.DeviceErrs
{
	public class OutOfRangeDeviceErrorResp : DeviceErrorResp
	{
		public OutOfRangeDeviceErrorResp(int? cmd, Dictionary<string, object> msg)
			: base(cmd, msg, -5)
		{
		}

		public override ResponseError Error => ResponseError.OutOfRangeDevice;
		public override string Result => $"{{\"error\": {Error.ToInt()}{(CmdId.HasValue ? ", \"cmd\": " + CmdId.Value.ToString(CultureInfo.InvariantCulture) : "")}}}";
	}
}
