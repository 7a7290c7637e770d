/*
 * Converts between a raw 84-byte sender record and an rSenderTable, in both directions.
 * CreateTable checks the record's start byte and name checksum, then reads the name, the four-byte
 * ASCII Y unit, a Y offset and up to 15 little-endian X and Y pairs. It scales X through the
 * analog input type and Y through the Y value spec, converts Y to the user's unit, and keeps the
 * table only if it validates. CreateData reverses this from the stored table and also writes the
 * big-screen id into byte 1. Both methods return true on failure and false on success, and share
 * _Table, _Name and _SenderData with the properties.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZenteVel.Sender.Table;
using ZenteVel.Units;
using ZenteVel.Utility;
using ZenteVel.Sender.YvalSpec;
using System.Linq;
using ZenteVel.Sender.InputType;
using ZenteVel.Memory.Checksum;

namespace ZenteVel.Sender.Factory
{

    public class TgProSenderFactory : ISenderTableFactory
    {
        #region Fields

        SenderYValSpecs _YvalSpecs;
        UnitSystem _InternalUnitSystem;
        ISenderFactoryConfig _IFactoryConfig;
        byte[] _SenderData;
        rSenderTable _Table;
        byte[] _Name;
        byte _NameChecksum;
        byte _BigScreenId;

        /// <summary>
        /// Maps each Y unit text the record can carry to the unit type name used for Y value spec
        /// lookup. The lookup is exact and case-sensitive, so "psi" is not found and CreateTable
        /// fails.
        /// </summary>
        readonly Dictionary<string, string> _YUnitTypeDic = new Dictionary<string, string>
        {
            { "F", "Temperature" },
            { "C", "Temperature" },
            { "%", "Level" },
            { "PSI", "Pressure" },
            { "kPa", "Pressure" },
            { "V", "Voltage" },
            { "A", "Current" },
            { "RPM", "Speed" },
            { "ft", "Length" },
            { "m", "Length" }
        };

        #endregion

        #region Constructor

        public TgProSenderFactory(SenderYValSpecs YvalSpecs,
                                   UnitSystem InternalUnitSystem,
                                   ISenderFactoryConfig FactoryConfig,
                                   byte BigScreenId)
        {
            _YvalSpecs = YvalSpecs;
            _InternalUnitSystem = InternalUnitSystem;
            _IFactoryConfig = FactoryConfig;
            _BigScreenId = BigScreenId;
        }

        #endregion

        #region Properties

        /// <summary>
        /// A null value clears the table, and an rSenderTable is stored as the same object without
        /// further work. Any other SenderTable is wrapped in a new rSenderTable, and only that
        /// branch runs Process against the Y value specs.
        /// </summary>
        public SenderTable Table
        {
            get => _Table;
            set
            {
                if (value == null)
                {
                    _Table = null;
                }
                else if (value as rSenderTable != null)
                {
                    _Table = value as rSenderTable;
                }
                else
                {
                    _Table = new rSenderTable(value);
                    _Table.Process(_YvalSpecs);
                }
            }
        }

        public byte[] SenderName
        {
            get => _Name;
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                }
            }
        }

        public byte[] SenderData
        {
            get => _SenderData;
        }

        public UnitSystem InternalUnitSystem
        {
            get => _InternalUnitSystem;
            set
            {
                if (value != _InternalUnitSystem)
                {
                    _InternalUnitSystem = value;
                }
            }
        }

        #endregion

        #region Functions - ISenderFactory

        public bool CreateTable(byte[] SenderData)
        {
            // The input is stored before any check, so SenderData returns this array even when the
            // method then fails.
            _SenderData = SenderData;

            if (!proValidateWriteArray(SenderData))
                return true;

            // Byte 83 packs two fields. The low nibble selects the analog input type through the
            // factory config, and the high nibble, read further down, selects the user's Y unit.
            byte deviceKey = (byte)(SenderData[83] & 0x0F);

            var inputtype =_IFactoryConfig.GetInputTypeForSender(deviceKey);
            if (inputtype == null)
                return true;

            // The 13 name bytes sit at offsets 7 to 19, the same range the checksum in byte 6 was
            // checked over.
            byte[] arrName = new byte[13];
            for (int i = 0; i < arrName.Length; i++)
            {
                arrName[i] = SenderData[i + 7];
            }
            _Name = arrName;

            byte[] yunits = new byte[4];
            // Bytes 2 to 5 hold the unit text, for example "PSI" followed by one zero byte. An
            // unreadable unit, or one with no unit type in the map, ends the method with true.
            Array.Copy(SenderData, 2, yunits, 0, 4);
            string proYUnit = GetProYUnits(yunits);
            if (proYUnit == null)
                return true;

            string proYUnitType = GetProYUnitType(proYUnit);
            if (proYUnitType == null)
                return true;

            string xunits = SenderFactoryLib.rGetXUnits(inputtype.InputType);

            double[] inputs = new double[15];
            // Each X point is a little-endian 16-bit raw value at 52 + 2x, passed through the
            // input type's CalculateValue. For example, bytes 0x2C and 0x01 give raw 300.
            double rawX = Convert.ToDouble(SenderData[52]) + ((Convert.ToDouble(SenderData[53]) * 256));
            inputs[0] = inputtype.CalculateValue(rawX);

            int x;
            // Reading stops at the first point equal to the one before it, and x ends as the
            // number of points kept. A repeat at x = 4 keeps points 0 to 3, and a run with no
            // repeat leaves x at 15. A repeat at x = 1 is bumped to 2, so the table keeps both
            // equal points.
            for (x = 1; x < 15; x++)
            {
                rawX = Convert.ToDouble(SenderData[52 + (2 * x)]) + ((Convert.ToDouble(SenderData[53 + (x * 2)]) * 256));
                inputs[x] = inputtype.CalculateValue(rawX);
                if (inputs[x] == inputs[x - 1])//When Relationship is checked, it'll be enough.
                {
                    if (x == 1)
                    {
                        x++;
                    }
                    break;
                }
            }

            double[] tableInputs = new double[x];
            Array.Copy(inputs, tableInputs, x);

            var yspec = _YvalSpecs.GetYValueSpec(proYUnitType, proYUnit);
            // Y values start at offset 22 in the same layout. Each raw value has the 16-bit offset
            // from bytes 20 and 21 subtracted before the spec's gain and offset apply. For
            // example, raw 110 with offset 10, gain 0.5 and spec offset 0 gives 50.
            double yOffset = Convert.ToDouble(SenderData[20]) + (Convert.ToDouble(SenderData[21]) * 256);
            double[] data = new double[x];
            for (int i = 0; i < x; i++)
            {
                data[i] = Convert.ToDouble(SenderData[(22 + (i * 2))]) + (Convert.ToDouble(SenderData[(23 + (i * 2))]) * 256);
                data[i] = data[i] - yOffset;
                data[i] = (data[i] * yspec.Gain) + yspec.Offset;
            }

            // The high nibble of byte 83 picks the user's unit within the unit type. Values are
            // converted point by point only when it differs from the unit the record was stored
            // in.
            string userYUnit = SenderFactoryLib.rGetUserYUnit(SenderData[83] >> 4, proYUnitType);
            if (userYUnit == null)
                return true;
            if (userYUnit != proYUnit)
            {
                for (int j = 0; j < data.Length; j++)
                {
                    UnitConverter.ConvertUnits(data[j], proYUnit, userYUnit, out double newvalue);
                    data[j] = newvalue;
                }
            }

            rSenderTable final = new rSenderTable(inputtype.InputType, proYUnitType, xunits, userYUnit, tableInputs, data, tableInputs.Length, new List<AnalogInputType> { inputtype });

            // Byte 82 is carried into the table unchanged, and CreateData writes it back to the
            // same place.
            final.sDeviceKey = SenderData[82];
            final.Process(_YvalSpecs);

            // Only a table that Process marks valid replaces _Table; on failure the previous table
            // stays.
            if (!final.IsValid)
                return true;

            _Table = final;

            return false;
        }

        /// <summary>
        /// Builds a new 84-byte record from _Table. The name and checksum are stored even when
        /// there is no valid table and the method returns true.
        /// </summary>
        public bool CreateData(byte[] NameAscii, byte NameChecksum)
        {
            _Name = NameAscii;
            _NameChecksum = NameChecksum;

            if (_Table == null)
                return true;

            byte[] data = new byte[84];
            if (!_Table.IsValid)
                return true;

            data[0] = _Table.InputType.ControlId;

            data[1] = _BigScreenId;

            // The spec is chosen by the internal unit system's equivalent of the table's Y unit.
            // So the unit text and scaling written follow InternalUnitSystem, not the unit the
            // table was read in.
            string internalYUnit = UnitConverter.GetEquivalent(_InternalUnitSystem, _Table.YUnit);
            var yspec = _YvalSpecs.GetYValueSpec(_Table.YUnitType, internalYUnit);

            // The unit is padded with zero bytes to four, which GetProYUnits trims again on read.
            byte[] proUnits = ConvertProUnitToAscii(yspec.Unit);

            data[2] = proUnits[0];
            data[3] = proUnits[1];
            data[4] = proUnits[2];
            data[5] = proUnits[3];

            data[6] = _NameChecksum;

            for (int i = 0; i < _Name.Length; i++)
            {
                data[i + 7] = _Name[i];
            }

            // BaseData holds Y values in its first MAX_TABLE_SIZE entries and X values after them.
            // Each Y is converted to the spec's unit, and the spec's gain and offset are undone to
            // recover its raw value.
            double[] baseData = _Table.BaseData;
            double[] rawYValues = new double[_Table.MAX_TABLE_SIZE];
            for (int i = 0; i < rawYValues.Length; i++)
            {
                UnitConverter.ConvertUnits(baseData[i], _Table.YUnit, yspec.Unit, out double newvalue);
                rawYValues[i] = (newvalue - yspec.Offset) / yspec.Gain;
            }
            double minValue = rawYValues.Min();
            // If any raw value is negative, its magnitude becomes the record's Y offset and is
            // added to every point, so all stored values are at least zero. With a minimum of -12,
            // the offset is 12 and that point is stored as 0; CreateTable subtracts the offset
            // again.
            double yOffsetValue = minValue < 0 ? minValue * -1 : 0;

            data[20] = Numbers.GetLowByte(yOffsetValue);
            data[21] = Numbers.GetHighByte(yOffsetValue);

            for (int i = 0; i < _Table.MAX_TABLE_SIZE; i++)
            {
                double datapoint = rawYValues[i] + yOffsetValue;

                data[22 + i * 2] = Numbers.GetLowByte(datapoint);
                data[23 + i * 2] = Numbers.GetHighByte(datapoint);

                // X values come from the second half of BaseData and go into the slots CreateTable
                // reads from offset 52.
                data[52 + i * 2] = Numbers.GetLowByte(baseData[i + _Table.MAX_TABLE_SIZE]);
                data[53 + i * 2] = Numbers.GetHighByte(baseData[i + _Table.MAX_TABLE_SIZE]);
            }

            data[82] = Convert.ToByte(_Table.sDeviceKey);

            // Rebuilds byte 83 as CreateTable reads it: the device key in the low nibble, and the
            // code for the table's Y unit in the high nibble.
            data[83] = (byte)(_Table.InputType.DeviceKey & 0x0F);
            data[83] = (byte)(data[83] + (SenderFactoryLib.rGetUserYUnit(_Table.YUnit) << 4));

            _SenderData = data;

            return false;
        }

        #endregion

        #region Functions - Helpers 
        /// <summary>
        /// Accepts the record unless the start byte is 255 or the 13 name bytes fail the checksum
        /// held in byte 6.
        /// </summary>
        static bool proValidateWriteArray(byte[] ArrayRead)
        {
            //validate startbyte
            if (ArrayRead[0] > 254)
                return false;

            //validate checksum
            byte[] nameBytes = ArrayRead.Skip(7).Take(13).ToArray();
            if (!nameBytes.IsTgCheckSumOk(ArrayRead[6]))
                return false;

            return true;
        }

        /// <summary>
        /// Returns null for an array that is not four bytes long or whose first byte is zero.
        /// Otherwise it decodes ASCII, so "kPa" plus one zero byte comes back as "kPa".
        /// </summary>
        static string GetProYUnits(byte[] RawYUnitBytes)
        {
            if ((RawYUnitBytes.Length != 4) || (RawYUnitBytes[0] == 0x0))
            {
                return null;
            }

            //In the PRO, the Unused bytes are instantiated as Chr(0) (which is Char 0x0). So, we have to trim that one.
            string yunit = Encoding.ASCII.GetString(RawYUnitBytes);
            return yunit.TrimEnd((Char)0x0);
        }

        string GetProYUnitType(string YUnits)
        {
            if (!_YUnitTypeDic.TryGetValue(YUnits, out string unittype))
            {
                return null;
            }

            return unittype;
        }

        /// <summary>
        /// Throws ArgumentException for text that encodes to more than four bytes. Shorter text is
        /// copied into a zero-filled four-byte array, so "%" becomes '%' followed by three zero
        /// bytes.
        /// </summary>
        static byte[] ConvertProUnitToAscii(string Unit)
        {
            byte[] data = Encoding.ASCII.GetBytes(Unit);
            if (data.Length > 4)
                throw new ArgumentException("Unit is longer than 4 characters.");
            else if (data.Length < 4)
            {
                byte[] newdata = new byte[4];
                Array.Copy(data, newdata, data.Length);
                data = newdata;
            }

            return data;
        }

        #endregion
    }
}
