using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using RapidCoreDriverLib.Main;

namespace ZenteVel.IntelHex
{
    /// <summary>
    /// Converts data segments to and from Intel HEX text. Type 00 data records are written, each
    /// run of addresses above 0xFFFF preceded by a type 04 extended linear address record.
    /// </summary>
    public class hex
    {
        private int _UpperAddress;

        /// <summary>
        /// Each segment becomes one record: ':', a 2-digit count, a 4-digit address, type 00, the
        /// data and a checksum. A length above 0xFF prints more digits than this fixed width.
        /// </summary>
        public string ConvertTo(List<DataSegment> Data)
        {
            string hexString = null;
            int upper = 0;
            foreach (DataSegment datum in Data)
            {
                if ((datum.StartAddress >> 16) != upper)
                {
                    upper = datum.StartAddress >> 16;
                    DataSegment ext = new DataSegment(0, 2, new byte[] { (byte)(upper >> 8), (byte)upper });
                    hexString += ":02000004" + this.ConvertBytesToHexStr(ext.Bytes, 2) + this.CalculateCrc(ext, 4) + System.Environment.NewLine;
                }
                hexString += ":" + datum.Length.ToString("X2", CultureInfo.InvariantCulture)
                    + (datum.StartAddress & 0xFFFF).ToString("X4", CultureInfo.InvariantCulture)
                    + "00"
                    + this.ConvertBytesToHexStr(datum.Bytes, datum.Length)
                    + this.CalculateCrc(datum, 0) + System.Environment.NewLine;
            }

            // End-of-file record, with no trailing newline. An empty list yields only this record.
            hexString += ":00000001FF";

            return hexString;
        }

        public List<DataSegment> ConvertFrom(Stream Str)
        {
            using (StreamReader sReader = new StreamReader(Str))
            {
                List<DataSegment> data = new List<DataSegment>();
                DataSegment datum;
                _UpperAddress = 0;
                do
                {
                    datum = this.ExtractRecord(sReader);
                    DataSegment.Add(datum, data);
                }
                while (datum != null);

                return data;
            }
        }

        private string ConvertBytesToHexStr(Byte[] Data, int PacketLength)
        {
            string hexStr = null;

            for (int i = 0; i < PacketLength; i++)
            {
                hexStr += Data[i].ToString("X2", CultureInfo.InvariantCulture);
            }

            return hexStr;
        }

        /// <summary>
        /// Calculate CRC for HEX record
        /// </summary>
        private string CalculateCrc(DataSegment Datum, byte Record)
        {
            // Sums the count, the address high and low bytes, the record type and the data. For
            // count 03, address 0x0030 and data 02 33 7A the sum is 0xE2, and 0x100 - 0xE2 = 0x1E.
            int crc = Datum.Length + Datum.StartAddress / 256 + (Datum.StartAddress & 0xFF) + Record;
            foreach (Byte b in Datum.Bytes)
            {
                crc = crc + b;
            }

            crc = ((256 - (crc & 0xFF)) & 0xFF);

            return crc.ToString("X2", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns null at end of stream and for every rejected line, so a bad record ends reading
        /// and later records are not read.
        /// </summary>
        private DataSegment ExtractRecord(StreamReader Str)
        {
            //Return end of stream.
            if (Str.Peek() < 0)
            {
                return null; //End of file
            }

            //Grab the record line
            string s = Str.ReadLine(); //Get Record String

            // An empty line throws here rather than returning null.
            if (s[0] != ':')
            {
                return null; //Start Character not valid
            }

            byte crc = Convert.ToByte(s.Substring(s.Length - 2, 2), 16);
            if (this.Checksum(s) != crc)
            {
                return null; //Checksum not equal
            }

            //Verfiy this is not end of file
            if (s.Substring(7, 2) == "01") //Record Type
            {
                return null; //End of file record
            }

            // Extended segment (02) and linear (04) address records set the upper address bits of
            // the data records after them.
            if (s.Substring(7, 2) == "02" || s.Substring(7, 2) == "04")
            {
                _UpperAddress = Convert.ToInt32(s.Substring(9, 4), 16) << (s.Substring(7, 2) == "04" ? 16 : 4);
                return this.ExtractRecord(Str);
            }

            // Start segment (03) and start linear (05) address records hold no memory data.
            if (s.Substring(7, 2) == "03" || s.Substring(7, 2) == "05")
            {
                return this.ExtractRecord(Str);
            }

            DataSegment datum = new DataSegment();
            datum.StartAddress = _UpperAddress + Convert.ToInt32(s.Substring(3, 4), 16); //Starting Address
            datum.Length = Convert.ToInt32(s.Substring(1, 2), 16);
            datum.Bytes = this.StringToBytes(s.Substring(9, datum.Length * 2));

            return datum;

        }

        /// <summary>
        /// Calculate CheckSum of a HEX Record
        /// </summary>
        private byte Checksum(string Record)
        {
            int check = 0;
            // Sums the hex pairs after ':' up to but not including the checksum pair, so a good
            // line reproduces its stored checksum.
            for (int i = 1; i < Record.Length - 2; i = i + 2)
            {
                check += Convert.ToInt32(Record.Substring(i, 2), 16);
            }
            return (byte)((256 - (check & 0xFF)) & 0xFF);
        }

        private byte[] StringToBytes(string Str)
        {
            byte[] data = new byte[Str.Length / 2];
            for (int i = 0; i < Str.Length; i = i + 2)
            {
                data[i / 2] = Convert.ToByte(Str.Substring(i, 2), 16);
            }

            return data;
        }
        
    }
}
