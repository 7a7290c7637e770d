/*
 * Snaps a number to the nearest multiple of a configured interval, and applies the same rounding
 * in both conversion directions.
 */
using System;
using ZenteVel.ConfigMng;
using ZenteVel.DataHandlers;
using System.Xml.Linq;
using ZenteVel.Memory;

namespace PelvaVio.UiCore.DataHandlers
{
   public class RoundToIntervalDataHandler : IDataHandler
   {
      private double _RoundingInterval = 1.0D;

      public RoundToIntervalDataHandler(XElement ConfigInfo)
      {
         string IntervalStr = ConfigSource.GetAttribute(ConfigInfo, "Interval");
         // The interval is parsed with the invariant culture, so a dot is always the decimal
         // separator.
         _RoundingInterval = System.Convert.ToDouble(IntervalStr, new System.Globalization.CultureInfo(string.Empty));
      }

      #region IDataHandler Members

      public Val Process(Val Value)
      {
         double Quotient = ValConvert.ToDouble(Value) / _RoundingInterval;
         double Truncated = Math.Truncate(Quotient);

         double Result;
         // Halves round up: with an interval of 0.5, 1.3 gives quotient 2.6, fraction 0.6 and
         // result 1.5, while 1.2 gives 2.4 and result 1.0.
         if ((Quotient - Truncated) < 0.50)
         {
            Result = (Truncated * _RoundingInterval);
         }
         else
         {
            Result = ((Truncated + 1) * _RoundingInterval);
         }

         return new DoubleVal(Result);
      }

      public Val Convert(Mem ExternalDs, IFindControl ExternalHost, Val Value)
      {
         return this.Process(Value);
      }

      public Val ConvertBack(Mem ExternalDs, IFindControl ExternalHost, Val Value)
      {
         return this.Process(Value);
      }
      #endregion
   }
}
