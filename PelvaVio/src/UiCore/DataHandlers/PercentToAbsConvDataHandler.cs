/*
 * Turns a pair of numeric settings, found by key on the host, into an action string that sets a
 * value. Forward mode scales a percent setting by a base setting, and reverse mode expresses an
 * absolute setting as a percent of the base. The incoming value and memory are ignored, and the
 * conversion only runs one way.
 */
using System;
using ZenteVel.ConfigMng;
using ZenteVel.DataHandlers;
using ZenteVel.Memory;

namespace PelvaVio.UiCore.DataHandlers
{
   public class PercentToAbsConvDataHandler : IDataHandler
   {
      private string _RelOrAbsSettingKey;
      private string _BaseSettingKey;
      /// <summary>
      /// Chosen at construction: false, the default from the two-argument constructor, selects
      /// percent-to-absolute, and true selects absolute-to-percent.
      /// </summary>
      private bool _Reverse = false;

      public PercentToAbsConvDataHandler(string PercentSettingKey, string BaseSettingKey)
      {
         _RelOrAbsSettingKey = PercentSettingKey;
         _BaseSettingKey = BaseSettingKey;
      }

      public PercentToAbsConvDataHandler(string RelOrAbsSettingKey, string BaseSettingKey, bool Reverse)
      {
         _RelOrAbsSettingKey = RelOrAbsSettingKey;
         _BaseSettingKey = BaseSettingKey;
         _Reverse = Reverse;
      }

      private Val ConvertPercentToAbsolute(IFindControl ExternalHost)
      {
         // Both settings must exist on the host as SettingNumber; a missing key or another control
         // type throws InvalidOperationException.
         SettingNumber BaseSetting = ExternalHost.FindControl(_BaseSettingKey) as SettingNumber;
         if (BaseSetting == null)
         {
            throw new InvalidOperationException("The base setting specified is invalid.");
         }

         SettingNumber PercentSetting = ExternalHost.FindControl(_RelOrAbsSettingKey) as SettingNumber;
         if (PercentSetting == null)
         {
            throw new InvalidOperationException("The percent setting specified is invalid.");
         }

         string Val;
         // A checked setting yields the Disabled action instead of a number.
         if (PercentSetting.Checked)
         {
            Val = "[Value][=][Disabled]";
         }
         else
         {
            // For example, 25 percent of a base of 180 gives 45 and the string [Value][=][45];
            // decimal Math.Round rounds halves to even, so 12.5 becomes 12.
            var ConvValue = Math.Round((PercentSetting.Value / 100M) * BaseSetting.Value);
            Val = "[Value][=][" + ConvValue.ToString() + "]";
         }

         return new ActionsVal(Val);
      }

      private Val ConvertAbsoluteToPercent(IFindControl ExternalHost)
      {
         SettingNumber BaseSetting = ExternalHost.FindControl(_BaseSettingKey) as SettingNumber;
         if (BaseSetting == null)
         {
            throw new InvalidOperationException("The base setting specified is invalid.");
         }

         SettingNumber AbsoluteSetting = ExternalHost.FindControl(_RelOrAbsSettingKey) as SettingNumber;
         if (AbsoluteSetting == null)
         {
            throw new InvalidOperationException("The absolute setting specified is invalid.");
         }

         string Val;
         if (AbsoluteSetting.Checked)
         {
            Val = "[Value][=][Disabled]";
         }
         else
         {
            // For example, 45 against a base of 180 gives 25; a base of zero throws
            // DivideByZeroException.
            var ConvValue = Math.Round((AbsoluteSetting.Value / BaseSetting.Value) * 100M);
            Val = "[Value][=][" + ConvValue.ToString() + "]";
         }

         return new ActionsVal(Val);
      }
      #region IDataHandler Members

      public Val Convert(Mem ExternalDs, IFindControl ExternalHost, Val Value)
      {
         if (!_Reverse)
         {
            return this.ConvertPercentToAbsolute(ExternalHost);
         }
         else
         {
            return this.ConvertAbsoluteToPercent(ExternalHost);
         }
      }

      public Val ConvertBack(Mem ExternalDs, IFindControl ExternalHost, Val Value)
      {
         throw new NotSupportedException();
      }

      #endregion
   }
}
