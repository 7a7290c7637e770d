/*
 * Device error subclass for a syntax error reply with device code -4. Error is SyntaxDevice, and
 * Result adds cmd only when a command id is present.
 */
using System.Collections.Generic;
using System.Globalization;

namespace customizerDriversLib.Protocol.Responses.Errors.DeviceErrs
{
	public class SyntaxDeviceErrorResp : DeviceErrorResp
	{
		public SyntaxDeviceErrorResp(int? cmd, Dictionary<string, object> msg)
			: base(cmd, msg, -4)
		{
		}

		public override ResponseError Error => ResponseError.SyntaxDevice;
		public override string Result => $"{{\"error\": {Error.ToInt()}{(CmdId.HasValue ? ", \"cmd\": " + CmdId.Value.ToString(CultureInfo.InvariantCulture) : "")}}}";
	}
}
