/*
 * Device error subclass for a truncated reply with device code -3. Error is TrucatedDevice, and
 * Result adds cmd only when a command id is present.
 */
using System.Collections.Generic;
using System.Globalization;

namespace customizerDriversLib.Protocol.Responses.Errors.DeviceErrs
{
	public class TruncatedDeviceErrorResp : DeviceErrorResp
	{
		public TruncatedDeviceErrorResp(int? cmd, Dictionary<string, object> msg)
			: base(cmd, msg, -3)
		{
		}

		public override ResponseError Error => ResponseError.TrucatedDevice;
		public override string Result => $"{{\"error\": {Error.ToInt()}{(CmdId.HasValue ? ", \"cmd\": " + CmdId.Value.ToString(CultureInfo.InvariantCulture) : "")}}}";
	}
}
