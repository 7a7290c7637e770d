/*
 * Merges the segments of a multi-segment DFU image so that segments sharing flash sectors become
 * one contiguous segment. The constructor flattens every bank's sectors into address-sorted
 * ranges. Translate sorts segments by address, groups them by the sector indexes they touch, and
 * builds one merged segment per group. The result is a new image that keeps the original metadata.
 * When nothing would merge, the input image is returned as is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using customizerDriversLib.Interop.Stm32CubeProgrammer;

namespace customizerDriversLib.Dfu
{
    /// <summary>
    /// Rebuilds firmware images so each SREC segment lands in sector-sized blocks before DFU.
    /// Sector size comes from the caller (e.g. GetMemoryStructure in DfuProgrammerFactory).
    /// </summary>
    public class DfuImageSectorTranslator
    {
        /// <summary>
        /// Sorted by start address; a segment's touched sectors are the indexes into this list.
        /// </summary>
        private readonly System.Collections.ObjectModel.ReadOnlyCollection<SectorRange> _sectorRanges;

        public DfuImageSectorTranslator(StorageStructureHi storageStructure)
        {
            _sectorRanges = new System.Collections.ObjectModel.ReadOnlyCollection<SectorRange>(BuildSectorRanges(storageStructure));
        }

        public DfuImage Translate(DfuImage file)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            // An invalid image, a single segment or an empty sector map leaves nothing to merge,
            // so the caller gets the same instance back.
            if (!file.IsValid || file.Data.Count <= 1 || _sectorRanges.Count == 0)
            {
                return file;
            }

            // Ordered segments reduce backtracking while grouping.
            var ordered = file.Data.OrderBy(s => s.Address).ToList();
            var groups = BuildGroups(ordered);
            // Equal counts mean no two segments shared a sector, so every group holds exactly one
            // segment and the original image is returned.
            if (groups.Count == ordered.Count)
            {
                return file;
            }

            var translated = new List<DfuImageData>(groups.Count);
            foreach (var group in groups.OrderBy(g => g.StartAddress))
            {
                translated.Add(BuildMergedSegment(group));
            }

            // CreateNew passes the original metadata provider to the merged image.
            return file.CreateNew(translated);
        }

        /// <summary>
        /// A segment that shares a sector with several existing groups joins the first of them, and
        /// the others are folded in and removed. A segment that bridges two earlier groups
        /// therefore turns them into one group.
        /// </summary>
        private List<SegmentGroup> BuildGroups(IReadOnlyList<DfuImageData> segments)
        {
            var groups = new List<SegmentGroup>();

            foreach (var segment in segments)
            {
                var touchedSectors = FindTouchedSectors(segment);

                // If a range cannot be inferred from metadata, keep the original
                // segment isolated so behavior matches pre-optimization writes.
                if (touchedSectors.Count == 0)
                {
                    // An empty sector set overlaps nothing, so this group never absorbs later
                    // segments.
                    groups.Add(new SegmentGroup(segment, touchedSectors));
                    continue;
                }

                // SREC segments are address-ordered and can overlap/gap map sectors arbitritraly.
                // Grouping by touched index ranges prevents splitting writes into
                // many tiny transfers when segments share or cross sectors.
                var overlapping = groups.Where(g => g.Sectors.Overlaps(touchedSectors)).ToList();

                if (overlapping.Count == 0)
                {
                    groups.Add(new SegmentGroup(segment, touchedSectors));
                    continue;
                }

                var primary = overlapping[0];
                primary.Add(segment, touchedSectors);

                for (int i = 1; i < overlapping.Count; i++)
                {
                    var other = overlapping[i];
                    primary.Merge(other);
                    groups.Remove(other);
                }
            }

            return groups;
        }

        private HashSet<int> FindTouchedSectors(DfuImageData segment)
        {
            var touched = new HashSet<int>();

            long segmentStart = segment.Address;
            // The end is exclusive, so a zero-size segment yields no sectors.
            long segmentEnd = segment.Address + segment.Size;
            if (segmentEnd <= segmentStart)
            {
                return touched;
            }

            for (int i = 0; i < _sectorRanges.Count; i++)
            {
                var sector = _sectorRanges[i];
                // Half-open intervals intersect when each one starts before the other ends. With a
                // sector at 0x4000-0x8000, a segment at 0x3F00 of size 0x200 ends at 0x4100 and
                // touches it, while one ending exactly at 0x4000 does not.
                if (segmentStart < sector.EndExclusive && segmentEnd > sector.Start)
                {
                    touched.Add(i);
                }
            }

            return touched;
        }

        /// <summary>
        /// The merged segment spans only from the lowest segment start to the highest segment end
        /// in the group, not whole sectors. For example, segments at 0x100 (size 0x100) and 0x3F00
        /// (size 0x200) give start 0x100 and size 0x4000.
        /// </summary>
        private static DfuImageData BuildMergedSegment(SegmentGroup group)
        {
            int start = group.StartAddress;
            // checked throws OverflowException if the span does not fit in an int.
            int size = checked(group.EndAddressExclusive - group.StartAddress);

            // Gaps are filled with the erased flash value.
            var merged = new byte[size];
            for (int i = 0; i < merged.Length; i++)
            {
                merged[i] = 0xFF;
            }

            foreach (var segment in group.Segments)
            {
                // The offset is never negative, because start is the minimum address in the group.
                // Where segments overlap, the one copied later in list order wins.
                int offset = segment.Address - start;
                Array.Copy(segment.Data, 0, merged, offset, segment.Size);
            }

            return new DfuImageData(start, size, merged);
        }

        private static List<SectorRange> BuildSectorRanges(StorageStructureHi storageStructure)
        {
            var ranges = new List<SectorRange>();

            if (storageStructure.Banks == null || storageStructure.Banks.Length == 0)
            {
                return ranges;
            }

            foreach (var bank in storageStructure.Banks)
            {
                if (bank.Sectors == null || bank.Sectors.Length == 0)
                {
                    continue;
                }

                foreach (var sector in bank.Sectors)
                {
                    // Zero-size sectors and ranges whose end is not above their start are dropped,
                    // so they can never be reported as touched.
                    if (sector.Size == 0)
                    {
                        continue;
                    }

                    long start = sector.Address;
                    long endExclusive = start + sector.Size;
                    if (endExclusive <= start)
                    {
                        continue;
                    }

                    ranges.Add(new SectorRange(start, endExclusive));
                }
            }

            return ranges.OrderBy(s => s.Start).ToList();
        }

        private readonly struct SectorRange
        {
            public SectorRange(long start, long endExclusive)
            {
                Start = start;
                EndExclusive = endExclusive;
            }

            public long Start { get; }

            public long EndExclusive { get; }
        }

        private sealed class SegmentGroup
        {
            public SegmentGroup(DfuImageData segment, HashSet<int> sectors)
            {
                Segments = new List<DfuImageData> { segment };
                // The set is copied so that later unions do not change the caller's set.
                Sectors = new HashSet<int>(sectors);
                StartAddress = segment.Address;
                EndAddressExclusive = checked(segment.Address + segment.Size);
            }

            public List<DfuImageData> Segments { get; }

            public HashSet<int> Sectors { get; }

            public int StartAddress { get; private set; }

            public int EndAddressExclusive { get; private set; }

            /// <summary>
            /// Widens the group's bounds to include the new segment. The bounds and the sector set
            /// only ever grow.
            /// </summary>
            public void Add(DfuImageData segment, HashSet<int> sectors)
            {
                Segments.Add(segment);
                Sectors.UnionWith(sectors);
                StartAddress = Math.Min(StartAddress, segment.Address);
                EndAddressExclusive = Math.Max(EndAddressExclusive, checked(segment.Address + segment.Size));
            }

            public void Merge(SegmentGroup other)
            {
                Segments.AddRange(other.Segments);
                Sectors.UnionWith(other.Sectors);
                StartAddress = Math.Min(StartAddress, other.StartAddress);
                EndAddressExclusive = Math.Max(EndAddressExclusive, other.EndAddressExclusive);
            }
        }
    }
}
