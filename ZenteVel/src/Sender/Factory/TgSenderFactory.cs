/*
 * Converts between an 80-byte sender record and an rSenderTable, in both directions. The layout
 * puts a Y unit type code in byte 1, the name checksum in byte 2, the name from byte 3, Y values
 * from 16 and X values from 46. It also stores a current-resistor value split across bytes 77 and
 * 79. Y values are stored in one fixed unit per unit type, given by rGetEepromYUnit, and converted
 * to the user's unit on read and back on write. CreateTable configures the input type and builds
 * and validates the table, while CreateData writes _Table into a new record; both return true on
 * failure and false on success.
 */
using System;
using System.Collections.Generic;
using ZenteVel.Sender.Table;
using ZenteVel.Units;
using ZenteVel.Utility;
using ZenteVel.Sender.YvalSpec;
using System.Linq;
using ZenteVel.Sender.InputType;
using ZenteVel.Memory.Checksum;

namespace ZenteVel.Sender.Factory
{
    public class TgSenderFactory : ISenderTableFactory
    {
        #region Fields

        SenderYValSpecs _YvalSpecs;
        UnitSystem _InternalUnitSystem;
        ISenderFactoryConfig _IFactoryConfig;
        byte[] _SenderData;
        rSenderTable _Table;
        byte[] _Name;
        byte _NameChecksum;

        #endregion

        #region Constructor

        public TgSenderFactory(SenderYValSpecs YvalSpecs,
                                   UnitSystem InternalUnitSystem,
                                   ISenderFactoryConfig FactoryConfig)
        {
            _YvalSpecs = YvalSpecs;
            _InternalUnitSystem = InternalUnitSystem;
            _IFactoryConfig = FactoryConfig;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Null clears the table, and an rSenderTable is kept as the same object. Any other
        /// SenderTable is wrapped in a new rSenderTable and processed against the Y value specs.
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

        #region Functions

        public bool CreateTable(byte[] SenderData)
        {
            // This method never assigns _SenderData, so SenderData keeps returning whatever the
            // last CreateData produced, or null.
            if (!rValidateWriteArray(SenderData))
                return true;

            // Byte 78 packs the device key in its low nibble and the user's Y unit code in its
            // high nibble.
            byte deviceKey = (byte)(SenderData[78] & 0x0F);

            var inputtype = _IFactoryConfig.GetInputTypeForSender(deviceKey);
            if (inputtype == null)
                return true;

            // The resistor value is decoded from bytes 77 and 79. It is applied only when the
            // input type is a circuit type and is also a CircuitAnalogType.
            int resistance = Get4to20mAOhms(SenderData[77], SenderData[79]);
            if (inputtype.InputType == SenderType.Circuit && inputtype as CircuitAnalogType != null)
            {
                (inputtype as CircuitAnalogType).Resistance = resistance;
            }

            // The 13 name bytes at offsets 3 to 15 are the range checked against the checksum in
            // byte 2.
            byte[] nameBytes = new byte[13];
            for (int i = 0; i < nameBytes.Length; i++)
            {
                nameBytes[i] = SenderData[i + 3];
            }
            _Name = nameBytes;

            string xunits;
            string yunittype;
            string EepromYUnit;
            // Any ArgumentException from these three lookups ends the method with true. For
            // example, rGetEepromYUnit throws for a unit type it has no case for.
            try
            {
                xunits = SenderFactoryLib.rGetXUnits(inputtype.InputType);
                yunittype = _IFactoryConfig.GetYaxisUnitTypeAsKey(SenderData[1]);
                EepromYUnit = rGetEepromYUnit(yunittype);
            }
            catch (ArgumentException)
            {
                return true;
            }

            double[] inputs;
            // X points are little-endian 16-bit raw values at 46 + 2x, scaled by the input type's
            // CalculateValue.
            double rawX = Convert.ToDouble(SenderData[46]) + ((Convert.ToDouble(SenderData[47]) * 256));
            inputs = new double[15];
            inputs[0] = inputtype.CalculateValue(rawX);

            int x;
            // Reading stops at the first value equal to the previous one, and x ends as the count
            // kept: a repeat at x = 5 keeps five points, and no repeat keeps 15. A repeat at x = 1
            // is bumped to 2, so two points remain.
            for (x = 1; x < 15; x++)
            {
                rawX = Convert.ToDouble(SenderData[46 + (2 * x)]) + ((Convert.ToDouble(SenderData[47 + (x * 2)]) * 256));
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

            var yspec = _YvalSpecs.GetYValueSpec(yunittype, EepromYUnit);
            double[] data = new double[x];
            for (int i = 0; i < x; i++)
            {
                // There is no offset field in this record. Raw 200 with gain 0.5 and offset -40
                // gives 60 in the unit type's fixed unit, such as F for temperature.
                data[i] = (Convert.ToDouble(SenderData[(16 + (i * 2))]) + (Convert.ToDouble(SenderData[(17 + (i * 2))]) * 256)) * yspec.Gain + yspec.Offset;
            }

            string userYUnit = SenderFactoryLib.rGetUserYUnit(SenderData[78] >> 4, yunittype);
            if (userYUnit == null)
                return true;
            // Conversion runs only when the user's unit, from the high nibble of byte 78, differs
            // from the fixed storage unit.
            if (userYUnit != EepromYUnit)
            {
                for (int j = 0; j < data.Length; j++)
                {
                    UnitConverter.ConvertUnits(data[j], EepromYUnit, userYUnit, out double newvalue);
                    data[j] = newvalue;
                }
            }
            rSenderTable final = new rSenderTable(inputtype.InputType, yunittype, xunits, userYUnit, tableInputs, data, tableInputs.Length, new List<AnalogInputType> { inputtype });

            // Byte 76 passes into the table unchanged and is written back to the same offset by
            // CreateData.
            final.sDeviceKey = SenderData[76];
            final.Process(_YvalSpecs);

            if (!final.IsValid)
                return true;

            _Table = final;

            return false;
        }

        public bool CreateData(byte[] NameAscii, byte NameChecksum)
        {
            _Name = NameAscii;
            _NameChecksum = NameChecksum;

            if (_Table == null)
                return true;

            // The new 80-byte record is written only after a valid table is confirmed; the name
            // and checksum fields are updated either way.
            byte[] cdata = new byte[80];
            if (!_Table.IsValid)
                return true;

            cdata[0] = _Table.InputType.ControlId;
            // Byte 1 gets the config's integer code for the unit type, the counterpart of
            // GetYaxisUnitTypeAsKey in CreateTable.
            cdata[1] = (byte)_IFactoryConfig.GetYaxisUnitTypeAsInt(_Table.YUnitType);
            cdata[2] = _NameChecksum;

            for (int i = 0; i < _Name.Length; i++)
            {
                cdata[i + 3] = _Name[i];
            }

            // The values are converted to the fixed unit for the type below, so the spec is looked
            // up by that unit, as CreateTable does when reading.
            var yspec = _YvalSpecs.GetYValueSpec(_Table.YUnitType, rGetEepromYUnit(_Table.YUnitType));
            double[] baseData = _Table.BaseData;
            for (int i = 0; i < _Table.MAX_TABLE_SIZE; i++)
            {
                // Each Y value is converted and has the spec's gain and offset undone to a raw
                // value. The matching X value comes from the second half of BaseData and goes to
                // offset 46 + 2i.
                double newvalue = (SenderFactoryLib.ConvertUnits(baseData[i], _Table.YUnitType, _Table.YUnit) - yspec.Offset) / yspec.Gain;
                cdata[16 + i * 2] = Numbers.GetLowByte(newvalue);
                cdata[17 + i * 2] = Numbers.GetHighByte(newvalue);
                cdata[46 + i * 2] = Numbers.GetLowByte(baseData[i + _Table.MAX_TABLE_SIZE]);
                cdata[47 + i * 2] = Numbers.GetHighByte(baseData[i + _Table.MAX_TABLE_SIZE]);
            }

            cdata[76] = Convert.ToByte(_Table.sDeviceKey);
            // The resistor is split into its low byte at 77 and high byte at 79, the same bytes
            // Get4to20mAOhms decodes on read.
            cdata[77] = Numbers.GetLowByte(_Table.CurrentResistorOhms);
            cdata[79] = Numbers.GetHighByte(_Table.CurrentResistorOhms);

            // Byte 78 is rebuilt with the device key in the low nibble and the code for the
            // table's Y unit in the high nibble.
            cdata[78] = (byte)(_Table.InputType.DeviceKey & 0x0F);
            cdata[78] = (byte)(cdata[78] + (SenderFactoryLib.rGetUserYUnit(_Table.YUnit) << 4));

            _SenderData = cdata;

            return false;
        }

        #endregion

        #region Functions - Helpers

        /// <summary>
        /// Rejects the record if byte 0 or byte 1 is 255, or if the name bytes fail the checksum in
        /// byte 2.
        /// </summary>
        bool rValidateWriteArray(byte[] ArrayRead)
        {
            //validate startbyte
            if (ArrayRead[0] > 254)
                return false;

            //validate control id
            if (ArrayRead[1] > 254)
                return false;

            //validate checksum
            byte[] nameBytes = ArrayRead.Skip(3).Take(13).ToArray();
            if (!nameBytes.IsTgCheckSumOk(ArrayRead[2]))
                return false;

            return true;
        }

        /// <summary>
        /// Gives the fixed unit each Y unit type is stored in, so "Pressure" gives "PSI". Any other
        /// text throws ArgumentException, which CreateTable catches and CreateData lets reach its
        /// caller.
        /// </summary>
        internal static string rGetEepromYUnit(string YUnitType)
        {
            switch (YUnitType)
            {
                case "Temperature":
                    return "F";
                case "Pressure":
                    return "PSI";
                case "Level":
                    return "%";
                case "Voltage":
                    return "V";
                case "Current":
                    return "A";
                case "Speed":
                    return "RPM";
                case "Length":
                    return "ft";
                default:
                    throw new ArgumentException("GetEepromYUnit of SenderTable argument is invalid.");
            }
        }

        /// <summary>
        /// A high byte of 0xFF means only the low byte counts, except that low bytes 0 and 255 give
        /// 0. Both bytes zero also give 0, and anything else gives HighByte * 256 + LowByte. For
        /// example, 0x2C with 0x01 gives 300, and 250 with 0xFF gives 250.
        /// </summary>
        int Get4to20mAOhms(byte LowByte, byte HighByte)
        {
            if (HighByte == 0xFF)
            {
                switch (LowByte)
                {
                    case 0:
                    case 255: return 0;
                    default: return LowByte;
                }
            }
            else if (LowByte == 0xFF && HighByte == 0xFF)
            {
                return 0;
            }
            else if (LowByte == 0 && HighByte == 0)
            {
                return 0;
            }
            else
            {
                return ((HighByte * 256) + LowByte);
            }

        }
        #endregion
    }
}
