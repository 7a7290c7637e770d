using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using PelvaVio.UiCore.ConfigMng;
using ZenteVel.Sender.Factory;
using ZenteVel.Sender.InputType;
using ZenteVel.Sender.YvalSpec;

namespace PelvaVio.UiCore
{
    /// <summary>
    /// The source of a sender setting. The device's analog inputs and the output units their
    /// tables may use come from the configuration's SenderTables (numbers in the invariant culture):
    /// &lt;Sender DeviceKey="1" Type="Resistive|Voltage|Circuit" ControlId="0" Gain="1" Min="0" Max="2000"&gt;
    ///   &lt;YVal UnitType="Temperature" Code="1" Unit="F" Gain="1" Offset="-40" Min="-40" Max="300"/&gt;
    /// &lt;/Sender&gt;
    /// Code is the unit type's number in the device record.
    /// </summary>
    public class SenderConfigXml : Settings.SettingsSource, ISenderFactoryConfig
    {
        private readonly ISettingSenderTableSource _SenderTables;

        public SenderConfigXml(string Key, ISettingDisplaySource DisplaySource, ISettingKeySource KeySource, ISettingSenderTableSource SenderTableSource)
            : base(Key, DisplaySource)
        {
            _SenderTables = SenderTableSource;
        }

        /// <summary>
        /// A new input type for the Sender with this DeviceKey, or null.
        /// </summary>
        public AnalogInputType GetInputTypeForSender(byte Key)
        {
            XElement sender = _SenderTables.GetAllSenderElements().FirstOrDefault(s => ConfigSource.GetAttribute(s, "DeviceKey") == Key.ToString(CultureInfo.InvariantCulture));
            if (sender == null)
            {
                return null;
            }
            SenderType type = (SenderType)Enum.Parse(typeof(SenderType), ConfigSource.GetAttribute(sender, "Type"));
            byte controlId = Convert.ToByte(ConfigSource.GetAttribute(sender, "ControlId"), CultureInfo.InvariantCulture);
            if (type == SenderType.Circuit)
            {
                return new CircuitAnalogType(controlId, Key, Number(sender, "Gain"), Number(sender, "Min"), Number(sender, "Max"));
            }
            return new AnalogInputType(type, controlId, Key, Number(sender, "Gain"), Number(sender, "Min"), Number(sender, "Max"));
        }

        public string GetYaxisUnitTypeAsKey(byte Code)
        {
            XElement yval = YVals().FirstOrDefault(y => ConfigSource.GetAttribute(y, "Code") == Code.ToString(CultureInfo.InvariantCulture));
            if (yval == null)
            {
                throw new ArgumentException("No unit type has the code " + Code + ".", "Code");
            }
            return ConfigSource.GetAttribute(yval, "UnitType");
        }

        public int GetYaxisUnitTypeAsInt(string UnitType)
        {
            XElement yval = YVals().FirstOrDefault(y => ConfigSource.GetAttribute(y, "UnitType") == UnitType);
            if (yval == null)
            {
                throw new ArgumentException("No code for the unit type " + UnitType + ".", "UnitType");
            }
            return Convert.ToInt32(ConfigSource.GetAttribute(yval, "Code"), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The output ranges of every YVal, by unit type.
        /// </summary>
        public SenderYValSpecs GetYValSpecs()
        {
            return new SenderYValSpecs(YVals().GroupBy(y => ConfigSource.GetAttribute(y, "UnitType")).ToDictionary(g => g.Key,
                g => g.Select(y => new RoYValSpec(ConfigSource.GetAttribute(y, "Unit"), Number(y, "Gain"), Number(y, "Offset"), Number(y, "Min"), Number(y, "Max"))).ToList()));
        }

        private IEnumerable<XElement> YVals()
        {
            return _SenderTables.GetAllSenderElements().SelectMany(s => s.Elements("YVal"));
        }

        private static double Number(XElement Element, string Name)
        {
            return Convert.ToDouble(ConfigSource.GetAttribute(Element, Name), CultureInfo.InvariantCulture);
        }
    }
}
