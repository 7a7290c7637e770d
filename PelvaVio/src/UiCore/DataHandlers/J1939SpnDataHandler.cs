namespace PelvaVio.UiCore.DataHandlers
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using PelvaVio.UiCore.DataHandlers;
    using ZenteVel.ConfigMng;
    using ZenteVel.DataHandlers;
    using ZenteVel.Memory;
    using ZenteVel.Utility;

    /// <summary>
    /// The J1939 data handler.
    /// </summary>
    internal class J1939SpnDataHandler : IDataHandler
    {
        /// <summary>
        /// The _ config info.
        /// </summary>
        private XElement _ConfigInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="J1939SpnDataHandler"/> class.
        /// </summary>
        /// <param name="ConfigInfo">
        /// The config Info.
        /// </param>
        public J1939SpnDataHandler(XElement ConfigInfo)
        {
            _ConfigInfo = ConfigInfo;
        }

        #region Private Methods

        /// <summary>
        /// The j 1939 spn handler.
        /// </summary>
        /// <param name="Data">
        /// The data.
        /// </param>
        /// <param name="RemoteData">
        /// The remote data.
        /// </param>
        /// <param name="RemoteHost">
        /// The remote Host.
        /// </param>
        /// <param name="Spn">
        /// The spn.
        /// </param>
        /// <returns>
        /// </returns>
        private bool J1939SpnHandler(byte[] Data, Mem RemoteData, IFindControl RemoteHost, out int Spn)
        {
            // The conversion method is read from the full Data, while the SPN bytes may first be
            // narrowed by the RawSpnValue handlers. This method always returns true.
            int CMethod = GetConversionMethod(Data, RemoteData, RemoteHost);
            byte[] SpnRawFCFD = Data;
            XElement SpnInfo = _ConfigInfo.Element("RawSpnValue");
            if (SpnInfo != null)
            {
                var DataValFactory = new DataHandlerFactory(new List<XElement>(SpnInfo.Elements()));
                SpnRawFCFD = ValConvert.ToByteArray(DataValFactory.Convert(RemoteData, RemoteHost, new ByteArrayVal(Data)));
            }

            Spn = ProcessSpn(SpnRawFCFD, CMethod);

            return true;
        }

        /// <summary>
        /// The process spn.
        /// </summary>
        /// <param name="RawSpn">
        /// The raw spn.
        /// </param>
        /// <param name="ConversionMethod">
        /// The conversion method.
        /// </param>
        /// <returns>
        /// </returns>
        private int ProcessSpn(byte[] RawSpn, int ConversionMethod)
        {
            // Methods 3 and 4 both read the bytes as a plain unsigned integer. Method 0 falls
            // through and keeps only the low 3 bits of byte 2. Methods 0 to 2 need at least 3
            // bytes.
            if (ConversionMethod > 2)
            {
                return (int)Numbers.BytesToUInt(RawSpn);
            }

            // Methods 1 and 2 spread a 19-bit SPN over three bytes: bits 0-2 in byte 2, and bits
            // 3-10 and 11-18 in bytes 0 and 1. Example for method 1: bytes {0, 23, 6} give (23 <<
            // 3) + 6 = 190.
            int Spn = RawSpn[2] & 7;
            if (ConversionMethod == 1)
            {
                Spn = Spn + (RawSpn[0] << 11);
                Spn += RawSpn[1] << 3;
            }
            else if (ConversionMethod == 2)
            {
                // Method 2 swaps bytes 0 and 1, so {23, 0, 6} also give 190.
                Spn += RawSpn[0] << 3;
                Spn += RawSpn[1] << 11;
            }

            return Spn;
        }

        /// <summary>
        /// The get conversion method.
        /// </summary>
        /// <param name="Data">
        /// The data.
        /// </param>
        /// <param name="RemoteData">
        /// The remote data.
        /// </param>
        /// <param name="RemoteHost">
        /// The remote Host.
        /// </param>
        /// <returns>
        /// </returns>
        private int GetConversionMethod(byte[] Data, Mem RemoteData, IFindControl RemoteHost)
        {
            // Without a CmBit element the bit defaults to 1, so the ConversionMethodValue element
            // is then required.
            int CmBit = 1;
            if (_ConfigInfo.Element("CmBit") != null)
            {
                var DataValFactory = new DataHandlerFactory(new List<XElement>(_ConfigInfo.Element("CmBit").Elements()));
                CmBit = ValConvert.ToInt(DataValFactory.Convert(RemoteData, RemoteHost, new ByteArrayVal(Data)));
            }

            // Return codes are 0 for an invalid bit or method, 4 for the plain integer layout, and
            // 1 to 3 for stored methods 0 to 2.
            if (CmBit != 0 && CmBit != 1)
            {
                return 0;
            }

            if (CmBit == 0)
            {
                return 4;
            }

            var MethodValFactory = new DataHandlerFactory(new List<XElement>(_ConfigInfo.Element("ConversionMethodValue").Elements()));
            var Value = MethodValFactory.Convert(RemoteData, RemoteHost, new ByteArrayVal(Data));
            int ConversionMethod = 4;
            ConversionMethod = ValConvert.ToInt(Value);
            if (ConversionMethod < 0 || ConversionMethod > 2)
            {
                return 0;
            }

            ConversionMethod++; // add one due to conversion offset from old method number
            return ConversionMethod;
        }

        /// <summary>
        /// The generate raw spn.
        /// </summary>
        /// <param name="Spn">
        /// The spn.
        /// </param>
        /// <param name="ConversionMethod">
        /// The conversion method.
        /// </param>
        /// <returns>
        /// The <see cref="byte[]"/>.
        /// </returns>
        private byte[] GenerateRawSpn(int Spn, int ConversionMethod)
        {
            // The result is always three bytes; method 0 leaves them all zero.
            var Raw = new byte[3];
            if (ConversionMethod == 0)
            {
                return Raw;
            }

            if (ConversionMethod == 1)
            {
                // This is the inverse of ProcessSpn method 1: SPN 190 gives {0, 23, 6}, and bits
                // above 18 are dropped.
                Raw[0] = (byte)((Spn >> 11) & 0xFF);
                Raw[1] = (byte)((Spn >> 3) & 0xFF);
                Raw[2] = (byte)(Spn & 7);
            }
            else if (ConversionMethod == 2)
            {
                Raw[0] = (byte)((Spn >> 3) & 0xFF);
                Raw[1] = (byte)((Spn >> 11) & 0xFF);
                Raw[2] = (byte)(Spn & 7);
            }
            else
            {
                // Methods 3 and 4 put the low byte first and bits 16-18 in byte 2, so SPN 190
                // gives {190, 0, 0}.
                Raw[0] = (byte)(Spn & 0xFF);
                Raw[1] = (byte)((Spn >> 8) & 0xFF);
                Raw[2] = (byte)((Spn >> 16) & 7);
            }

            return Raw;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The convert.
        /// </summary>
        /// <param name="RemoteData">
        /// The remote data.
        /// </param>
        /// <param name="RemoteHost">
        /// The remote Host.
        /// </param>
        /// <param name="Value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="Val"/>.
        /// </returns>
        public Val Convert(Mem RemoteData, IFindControl RemoteHost, Val Value)
        {
            // Turns raw bytes into the SPN number; ConvertBack turns an integer into three raw
            // bytes.
            int Spn;
            J1939SpnHandler(ValConvert.ToByteArray(Value), RemoteData, RemoteHost, out Spn);
            return new IntVal(Spn);
        }

        /// <summary>
        /// Converts a value to the raw format and overwrites the corresponding data in the memory map.
        /// </summary>
        /// <param name="RemoteData">
        /// The memory map.
        /// </param>
        /// <param name="RemoteHost">
        /// The host from which to read the data.
        /// </param>
        /// <param name="Value">
        /// Value with data to convert to raw format.
        /// </param>
        /// <returns>
        /// The <see cref="Val"/>.
        /// </returns>
        public Val ConvertBack(Mem RemoteData, IFindControl RemoteHost, Val Value)
        {
            // The conversion method is looked up from the value's own bytes, as in Convert.
            var ConversionMethod = GetConversionMethod(ValConvert.ToByteArray(Value), RemoteData, RemoteHost);
            return new ByteArrayVal(this.GenerateRawSpn(ValConvert.ToInt(Value), ConversionMethod));
        }
        #endregion
    }
}
