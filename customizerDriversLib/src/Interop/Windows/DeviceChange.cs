/*
 * An immutable record of one device arrival or removal. Its Id is used downstream to drop repeated
 * notifications for the same path.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Channels;


namespace customizerDriversLib.Interop.Windows
{
	public class DeviceChange
	{
		private readonly int _msgId;
		private readonly string _devicePath;
		private readonly DeviceChangeType _type;

		public DeviceChange(string devicePath, DeviceChangeType type, int msgId)
		{
			_devicePath = devicePath;
			_type = type;
			_msgId = msgId;
		}

		public int Id => _msgId;

		public string DevicePath => _devicePath;

		public DeviceChangeType Type => _type;
	}
}
