/*
 * Device error subclass for a general device failure with device code -1. Error is GeneralDevice,
 * and Result adds cmd only when the command id is non-null.
 */
using System.Collections.Generic;
using System.Globalization;

namespace customizerDriversLib.Protocol.Responses.Errors.DeviceErrs
{
	public class GeneralDeviceErrorResp : DeviceErrorResp
	{
		public GeneralDeviceErrorResp(int? cmd, Dictionary<string, object> msg)
			: base(cmd, msg, -1)
		{
		}

		public override ResponseError Error => ResponseError.GeneralDevice;
		public override string Result => $"{{\"error\": {Error.ToInt()}{(CmdId.HasValue ? ", \"cmd\": " + CmdId.Value.ToString(CultureInfo.InvariantCulture) : "")}}}";
	}
}
