/*
 * Converts between a raw byte array and a physical number using field definitions read from each
 * child element of the configuration. Decoding scales each field by gain and offset, converts it
 * to the configuration's Units and sums the fields. Encoding splits a number across the fields and
 * carries any remainder left after unit conversion into the next field. Convert and ConvertBack go
 * through FromByte and ToByte, using definitions built once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using ZenteVel.DataHandlers;
using ZenteVel.ConfigMng;
using ZenteVel.Units;
using ZenteVel.Utility;
using System.Globalization;
using ZenteVel.Memory;

namespace PelvaVio.UiCore.DataHandlers
{
   public class ValDataHandler:IDataHandler
   {
      /// <summary>
      /// One field of the raw data: where it lies, its length, its unit and the linear scaling raw
      /// * Gain + Offset.
      /// </summary>
      internal struct ValDef
      {
         internal int ByteOffset;
         internal int NumOfBytes;
         internal string Unit;
         internal decimal Gain;
         internal decimal Offset;
      }
      private readonly XElement _configInfo;
      private readonly ValDef[] _convsDefs;

      public ValDataHandler(XElement configInfo)
      {
         _configInfo = configInfo ?? throw new ArgumentNullException("configInfo");
         _convsDefs = CreateValDefs(new List<XElement>(configInfo.Elements()));
      }

      /// <summary>
      /// Missing attributes default to byte offset 0, one byte, no unit, gain 1 and offset 0, and
      /// numbers parse with the invariant culture. Every child element becomes a field, whatever
      /// its name.
      /// </summary>
      private static ValDef[] CreateValDefs(List<XElement> valDefsElements)
      {
         var returnArray = new ValDef[valDefsElements.Count];
         string attrib;
         for (int i = 0; i < valDefsElements.Count; i++)
         {
            attrib = ConfigSource.GetAttribute(valDefsElements[i], "ByteOffset");
            if (attrib == null)
               returnArray[i].ByteOffset = 0;
            else
               returnArray[i].ByteOffset = System.Convert.ToInt32(attrib, new CultureInfo(""));

            attrib = ConfigSource.GetAttribute(valDefsElements[i], "NumOfBytes");
            if (attrib == null)
               returnArray[i].NumOfBytes = 1;
            else
               returnArray[i].NumOfBytes = System.Convert.ToInt32(attrib, new CultureInfo(""));
            attrib = ConfigSource.GetAttribute(valDefsElements[i], "Units");
            returnArray[i].Unit = attrib;

            attrib = ConfigSource.GetAttribute(valDefsElements[i], "Gain");
            if (attrib == null)
               returnArray[i].Gain = decimal.One;
            else
               returnArray[i].Gain = System.Convert.ToDecimal(attrib, new CultureInfo(""));

            attrib = ConfigSource.GetAttribute(valDefsElements[i], "Offset");
            if (attrib == null)
               returnArray[i].Offset = 0;
            else
               returnArray[i].Offset = System.Convert.ToDecimal(attrib, new CultureInfo(""));
         }
         return returnArray;
      }
      /// <summary>
      /// The encoding buffer size is the sum of field lengths, so the fields are expected to fit
      /// within that total.
      /// </summary>
      private static int ByteArrayLength(ValDef[] Defs)
      {
         int retlength = 0;
         foreach (ValDef d in Defs)
            retlength += d.NumOfBytes;
         return retlength;
      }
      internal static decimal FromByte(byte[] data, string finalUnit, ValDef[] defs)
      {
         decimal retValue = 0;
         foreach (ValDef d in defs)
         {
            var temp = new byte[d.NumOfBytes];
            Array.Copy(data, d.ByteOffset, temp, 0, d.NumOfBytes);
            var retIValue = System.Convert.ToDecimal(Numbers.BytesToUInt(temp));
            // For example, raw 200 with Gain 0.5 and Offset -40 decodes to 60.
            retIValue = retIValue * d.Gain + d.Offset;
            // Unit conversion happens only when both the field unit and the target unit are given
            // and differ.
            if (d.Unit != null && (finalUnit != null && d.Unit != finalUnit))
            {
               double converted;
               UnitConverter.ConvertUnits(System.Convert.ToDouble(retIValue), d.Unit, finalUnit, out converted);
               retIValue = System.Convert.ToDecimal(converted);
            }
            retValue += retIValue;
         }
         return retValue;
      }
      internal static byte[] ToByte(Decimal number, string unit, ValDef[] defs)
      {
         var retbytes = new byte[ByteArrayLength(defs)];
         decimal intermediate = number;
         for (int i = 0; i < defs.Length; i++)
         {
            decimal temp = intermediate;
            if (unit != null && defs[i].Unit != null && unit != defs[i].Unit)
            {
               double converted;
               UnitConverter.ConvertUnits(System.Convert.ToDouble(temp), unit, defs[i].Unit, out converted);
               temp = System.Convert.ToDecimal(converted);
               intermediate = temp;
               // Fields other than the last keep the whole part and pass the leftover on, and the
               // last field rounds. For example, 90 minutes with an hours field then a minutes
               // field: the first field gets 1, the 0.5-hour leftover comes back as 30 minutes,
               // and the minutes field takes that unchanged.
               if (i != defs.Length - 1)
                  temp = Math.Truncate(temp);
               else
                  temp = Math.Round(temp);
               intermediate -= temp;

               UnitConverter.ConvertUnits(System.Convert.ToDouble(intermediate), defs[i].Unit, unit, out converted);
               intermediate = System.Convert.ToDecimal(converted);
            }
            else
               intermediate = 0;
            // Without a unit conversion, the field takes the whole remaining value and later
            // fields start from zero. The scaling is then reversed: 60 with Gain 0.5 and Offset
            // -40 gives 200.
            temp -= defs[i].Offset;
            temp /= defs[i].Gain;
            byte[] valueBytes = General.ConvertToByteArray(System.Convert.ToInt32(temp));
            // At most the field length in bytes is copied to the field's offset, or fewer if the
            // converted array is shorter.
            int numbytes = valueBytes.Length < defs[i].NumOfBytes ? valueBytes.Length : defs[i].NumOfBytes;
            Array.Copy(valueBytes, 0, retbytes, defs[i].ByteOffset, numbytes);
         }
         return retbytes;
      }
      #region IDataHandler Members

      public Val Convert(Mem RemoteData, IFindControl ControlsHost, Val Value)
      {
         return new DoubleVal(System.Convert.ToDouble(FromByte(ValConvert.ToByteArray(Value), ConfigSource.GetAttribute(_configInfo, "Units"), _convsDefs)));
      }

      public Val ConvertBack(Mem RemoteData, IFindControl ControlsHost, Val Value)
      {
         return new ByteArrayVal(ToByte(System.Convert.ToDecimal(ValConvert.ToDouble(Value)), ConfigSource.GetAttribute(_configInfo, "Units"), _convsDefs));
      }

      #endregion
   }
}
