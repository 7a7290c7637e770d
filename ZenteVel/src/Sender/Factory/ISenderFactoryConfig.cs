using ZenteVel.Sender.InputType;

namespace ZenteVel.Sender.Factory
{
    /// <summary>
    /// The device configuration a sender factory reads records with: the input types by key
    /// and the codes of the output unit types.
    /// </summary>
    public interface ISenderFactoryConfig
    {
        /// <summary>Null for an unknown key.</summary>
        AnalogInputType GetInputTypeForSender(byte Key);

        /// <summary>The UnitType name of a code; throws ArgumentException for an unknown one.</summary>
        string GetYaxisUnitTypeAsKey(byte Code);

        int GetYaxisUnitTypeAsInt(string UnitType);
    }
}
