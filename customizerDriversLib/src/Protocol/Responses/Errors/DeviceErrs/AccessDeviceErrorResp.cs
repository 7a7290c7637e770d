/*
 * Device error subclass for an access-denied reply. It passes device code -6 to the base and
 * reports AccessDeniedDevice. Result includes cmd only when a command id is set.
 */
using System.Collections.Generic;
using System.Globalization;

namespace customizerDriversLib.Protocol.Responses.Errors.DeviceErrs
{
	public class AccessDeviceErrorResp : DeviceErrorResp
	{
		public AccessDeviceErrorResp(int? cmd, Dictionary<string, object> msg)
			: base(cmd, msg, -6)
		{
		}

		public override ResponseError Error => ResponseError.AccessDeniedDevice;
		public override string Result => $"{{\"error\": {Error.ToInt()}{(CmdId.HasValue ? ", \"cmd\": " + CmdId.Value.ToString(CultureInfo.InvariantCulture) : "")}}}";

	}
}
