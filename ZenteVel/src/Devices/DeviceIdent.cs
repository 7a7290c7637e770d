/*
 * Identifies a device by key and serial number, with an extra DeviceId that both matching methods
 * ignore.
 */
namespace ZenteVel.Devices
{
	public class DeviceIdent
	{
		public string Key { get; set; }
		public int SerialNumber { get; set; }
		public int DeviceId { get; set; }

		public DeviceIdent()
		{
			SerialNumber = -1; //-1 is the wildcard character.
		}

		public DeviceIdent(string Key, int SerialNumber)
		{
			this.Key = Key;
			this.SerialNumber = SerialNumber;
			this.DeviceId = 0;
		}

		public DeviceIdent(string Key, int SerialNumber, int DeviceId)
		{
			this.Key = Key;
			this.SerialNumber = SerialNumber;
			this.DeviceId = DeviceId;
		}

		/// <summary>
		/// Fields are appended only when set: a null Key and a zero SerialNumber or DeviceId are
		/// skipped, so the default -1 serial still shows. For example, Key "A" with serial 5 gives
		/// "Device ID { Key:A, Serial#:5}".
		/// </summary>
		public override string ToString()
		{
			string strTextOut = "Device ID { ";

			if (Key != null)
			{
				strTextOut += "Key:" + Key;
			}

			if (SerialNumber != 0)
			{
				strTextOut += ", Serial#:" + SerialNumber;
			}

			if (DeviceId != 0)
			{
				strTextOut += ", DeviceId:" + DeviceId;
			}

			strTextOut += "}";

			return strTextOut;
		}

		/// <summary>
		/// Comparison is exact: a null Key on this instance never matches, and -1 is compared like
		/// any other serial.
		/// </summary>
		public bool IsMatch(string Key, int SerialNumber)
		{
			if (this.Key == null)
			{
				return false;
			}

			if (this.Key == Key && this.SerialNumber == SerialNumber)
			{
				return true;
			}

			return false;
		}

		public bool IsMatch(DeviceIdent DeviceIdentToCompare)
		{
			if (Key == null)
			{
				return false;
			}
			//Ignore the DeviceId, it's a bit dumb and useless now.
			if (Key == DeviceIdentToCompare.Key &&
				 SerialNumber == DeviceIdentToCompare.SerialNumber)
			{
				return true;
			}

			return false;
		}
	}
}
