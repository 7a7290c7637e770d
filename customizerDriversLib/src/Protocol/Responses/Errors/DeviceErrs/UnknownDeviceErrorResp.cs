/*
 * Device error subclass with device code -9999 and Error UnknownDeviceError. Result adds cmd only
 * when a command id is present.
 */
using System.Collections.Generic;
using System.Globalization;

namespace customizerDriversLib.Protocol.Responses.Errors.DeviceErrs
{
	public class UnknownDeviceErrorResp : DeviceErrorResp
	{
		public UnknownDeviceErrorResp(int? cmd, Dictionary<string, object> msg)
			: base(cmd, msg, -9999)
		{
		}

		public override ResponseError Error => ResponseError.UnknownDeviceError;
		public override string Result => $"{{\"error\": {Error.ToInt()}{(CmdId.HasValue ? ", \"cmd\": " + CmdId.Value.ToString(CultureInfo.InvariantCulture) : "")}}}";
	}
}
