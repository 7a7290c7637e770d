/*
 * Reads a byte array out of memory through the MemoryMap layout in its configuration, and returns
 * the bytes together with the read's success flag; ConvertBack passes values through unchanged.
 */
using System;
using System.Collections.Generic;
using ZenteVel.ConfigMng;
using ZenteVel.DataHandlers;
using RapidCoreDriverLib.Main;
using System.Xml.Linq;
using ZenteVel.Memory;

namespace PelvaVio.UiCore.DataHandlers
{
   public class MemMapDataHandler : IDataHandler
   {
      private XElement _ConfigXml;
      public MemMapDataHandler(XElement ConfigInfo)
      {
         _ConfigXml = ConfigInfo;
      }

      #region IDataHandler Members
      public Val Convert(Mem ExternalDs, IFindControl ExternalHost, Val Value)
      {
         // With DataSource set to Local, the incoming value's own bytes become the memory being
         // read, in place of the memory passed in.
         if (ConfigSource.GetAttribute(_ConfigXml, "DataSource") == "Local")
         {
            ExternalDs = new Mem();
            ExternalDs.AddRange(DataSegment.Create(ValConvert.ToByteArray(Value)));
         }

         byte [] Data;
         bool Result = MemMapHelper.GetByteArrayForRead(new MemMapXmlSource(_ConfigXml.Element("MemoryMap")), ExternalDs, out Data);

         return new ByteArrayVal(Data, Result);
      }

      public Val ConvertBack(Mem ExternalDs, IFindControl ExternalHost, Val Value)
      {
         return Value;
      }
      #endregion
   }
}
