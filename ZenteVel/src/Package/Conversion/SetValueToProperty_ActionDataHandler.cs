/*
 * Turns a named setting into an action: Convert finds the control under the stored key in the
 * host, reads the stored property from it and wraps that value's text in a single action string,
 * while ConvertBack is not supported.
 */
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.DataHandlers;
using ZenteVel.Memory;
using System;

namespace ZenteVel.Package.Conversion
{
  /// <summary>
  /// builds an action that sets Value to the value of a property of an IGetVal
  /// </summary>
  public class SetValueToProperty_ActionDataHandler : IDataHandler
  {
    string _SettingKey;
    PropertyId _PropertyId;

    public SetValueToProperty_ActionDataHandler(string SettingKey, PropertyId PropertyId)
    {
      _SettingKey = SettingKey;
      _PropertyId = PropertyId;
    }

    public Val Convert(Mem ExternalDs, IFindControl ExternalHost, Val Value)
    {
      // A missing control, or one that is not an IGetVal, yields an empty action list rather than
      // an error.
      IGetVal setting = ExternalHost.FindControl(_SettingKey) as IGetVal;
      if (setting == null)
        return new ActionsVal();

      Val valueToPass = setting.GetVal(_PropertyId);
      if (valueToPass == null)
        return new ActionsVal();

      return new ActionsVal($"[Value][=][{valueToPass.ToString()}]");
    }

    public Val ConvertBack(Mem ExternalDs, IFindControl ExternalHost, Val Value)
    {
      throw new NotSupportedException();
    }
  }
}
