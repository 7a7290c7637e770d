/*
 * Reads an image file into a DfuImageSet, guided by a list of image specs.
 */
using System.Collections.Generic;

namespace customizerDriversLib.Dfu
{
    public interface IDfuHexReader
    {
        bool ReadFile(string filePath, IList<DfuImageSpec> spec, out DfuImageSet dfuFile);
    }
}
