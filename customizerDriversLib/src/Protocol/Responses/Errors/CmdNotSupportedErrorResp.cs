/*
 * Builds an error response for a command that the given USB version does not support, and keeps
 * both for diagnostics. CmdId comes from the command, and Result serializes the
 * CommandNotSupported code as JSON.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using customizerDriversLib.Entry.Commands;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses.Errors
{
	public class CmdNotSupportedErrorResp : IResponse
	{
		ICmd _cmd;
		Version _usbVersion;

		public CmdNotSupportedErrorResp(ICmd command, Version usbVersion)
		{
			_cmd = command;
			_usbVersion = usbVersion;
		}

		public Version UsbVersion
		{
			get { return _usbVersion; }
		}

		public ResponseType RType { get => ResponseType.error; }

		public int? CmdId => _cmd.CmdId;

		public ResponseError Error => ResponseError.CommandNotSupported;

		/// <summary>
		/// The cmd field is appended only when the command id is non-zero. For id 0, Result is just
		/// the error object.
		/// </summary>
		public string Result => $"{{\"error\": {Error.ToInt()}" +
					$"{(CmdId.Value != 0 ? ", \"cmd\": " + CmdId.Value.ToString(CultureInfo.InvariantCulture) : "")}}}";

		public override string ToString() => $"{nameof(CmdNotSupportedErrorResp)} <Command {_cmd} is not supported for USB version {_usbVersion}.>";
	}
}
