/*
 * Loads a DFU application image from a file and reports how many devices are in DFU mode. OpenDfu
 * returns null when the path is empty or missing, when parsing yields no image, or when the image
 * is not valid.
 */
using System.IO;

using customizerDriversLib;
using customizerDriversLib.Dfu;
using customizerDriversLib.Dfu.Image.Parsers;
using customizerDriversLib.Entry.Metadata;

using PelvaVio.Main.AppEntry;
using PelvaVio.Main.Entity;

namespace PelvaVio.Library
{
    public static class DfuUtil
    {
        public static DfuImage OpenDfu(string Path)
        {
            DfuImage retVal = null;

            if (!string.IsNullOrEmpty(Path) && File.Exists(Path))
            {
                // The whole file is read into memory, so the file handle closes before parsing
                // starts.
                MemoryStream mem = new MemoryStream();

                using (FileStream file = File.OpenRead(Path))
                {
                    file.CopyTo(mem);
                }

                // CopyTo leaves the position at the end; without rewinding, the parser would start
                // at the end of the stream.
                mem.Position = 0;

                using (DfuFileParser parser = new DfuFileParser(mem, DfuImageType.Application))
                {
                    if (!parser.Parse())
                    {
                        retVal = parser.Image;
                    }
                }

                if ((retVal == null) || !retVal.IsValid)
                    retVal = null;
            }

            return retVal;
        }

        public static int NumOfDevicesInDfuMode()
        {
            return DeviceEntity.Factory.GetNumOfDevicesInDfuMode();
        }
    }
}
