using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using RapidCoreDriverLib.Main;
using ZenteVel.IntelHex;
using ZenteVel.Memory;

namespace PelvaVio.Library.IO
{
    /// <summary>
    /// The memory dump of a settings package: one part, /DataDump/Dump.hex, holding the image as
    /// Intel HEX, reached through a package relationship of its own type.
    /// </summary>
    public class DataDumpPart
    {
        private const string DUMP_PART_NAME = "/DataDump/Dump.hex";
        private const string PACKAGE_DUMP_REL = "http://schemas.pririlio.ca/controllerSettings/2013/dataDump";
        private const string HEX_MIME = "text/plain";

        /// <summary>
        /// hex.ConvertTo writes each segment as one record, whose length field holds at most 0xFF.
        /// </summary>
        private const int RECORD_LENGTH = 16;

        /// <summary>
        /// The part name is fixed, so a second dump in the same package throws, as a second main
        /// settings part does.
        /// </summary>
        public void Create(Package Pack, Mem Data)
        {
            List<DataSegment> records = new List<DataSegment>();
            foreach (DataSegment segment in Data.GetSectionData())
            {
                for (int offset = 0; offset < segment.Length; offset += RECORD_LENGTH)
                {
                    int length = Math.Min(RECORD_LENGTH, segment.Length - offset);
                    byte[] bytes = new byte[length];
                    Array.Copy(segment.Bytes, offset, bytes, 0, length);
                    records.Add(new DataSegment(segment.StartAddress + offset, length, bytes));
                }
            }

            PackagePart dumpPart = Pack.CreatePart(new Uri(DUMP_PART_NAME, UriKind.Relative),
                HEX_MIME, CompressionOption.Normal);
            using (StreamWriter writer = new StreamWriter(dumpPart.GetStream()))
            {
                writer.Write(new hex().ConvertTo(records));
            }

            Pack.CreateRelationship(dumpPart.Uri, TargetMode.Internal, PACKAGE_DUMP_REL);
        }

        /// <summary>
        /// Null when the package has no dump. Records that touch are joined again, so each section
        /// comes back whole, in address order.
        /// </summary>
        public Mem ExtractMem(Package Pack)
        {
            foreach (PackageRelationship r in Pack.GetRelationshipsByType(PACKAGE_DUMP_REL))
            {
                Mem dump = new Mem();
                dump.AddRange(new hex().ConvertFrom(Pack.GetPart(r.TargetUri).GetStream(FileMode.Open)));
                dump.Format(false);
                return dump;
            }

            return null;
        }
    }
}
