/*
 * Wraps one operating-system binding of the native programmer API behind ICubeProgrammer. Each
 * public operation hands a lambda to Native, which takes the lock, performs the one-time setup,
 * points _progress at the caller's progress, and turns a missing library into that operation's
 * failure value. The library calls back through three delegates: log text accumulates in _log for
 * GetLog, and loadBar percentages go to the running call's progress. Memory the library hands out
 * is copied into managed arrays, then returned through DeleteInterfaceList, FreeFileData or
 * FreeLibraryMemory. WriteMemory reads the flash layout first to choose the sectors to erase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using customizerDriversLib.Dfu;
using customizerDriversLib.Dfu.Image;
using customizerDriversLib.Interop.Stm32CubeProgrammer.Linux;
using customizerDriversLib.Interop.Stm32CubeProgrammer.Mac;
using customizerDriversLib.Interop.Stm32CubeProgrammer.Windows;

namespace customizerDriversLib.Interop.Stm32CubeProgrammer
{
    /// <summary>
    /// Drives the STM32CubeProgrammer API library of the running operating system. Every native
    /// call runs under one lock; the library is set up on first use. When the library cannot be
    /// loaded, no device is listed and every operation fails. Connect, Execute, ReadFile,
    /// ReadMemory and WriteMemory return true when they failed (a native result other than 0).
    /// </summary>
    public class StCubeProg : ICubeProgrammer
    {
        /// <summary>
        /// sizeof(dfuDeviceInfo); usbIndex (char[10]) is its first field.
        /// </summary>
        private const int DfuDeviceInfoSize = 224;
        /// <summary>
        /// Number of bytes read for usbIndex; the text may include the terminator and padding,
        /// which GetDfuDevices cuts at the first NUL.
        /// </summary>
        private const int UsbIndexLength = 10;

        /// <summary>
        /// Chosen once, by operating system, in the constructor; every call through it goes via
        /// Native.
        /// </summary>
        private readonly StCubeProgApi _api;
        /// <summary>
        /// Guards setup, every native call, _progress and _log; GetLog takes the same lock to read
        /// the log.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Gets logMessage text and missing-library messages appended; nothing here clears it, so
        /// GetLog returns everything since construction.
        /// </summary>
        private readonly StringBuilder _log = new StringBuilder();

        // Held in fields so the delegates outlive the native pointers the library keeps.
        private readonly InitProgressBar _initProgressBar;
        private readonly LogMessage _logMessage;
        private readonly LoadBar _loadBar;

        /// <summary>
        /// Set by Native for the length of one call and reset to null afterwards, so loadBar
        /// reports only to the call that passed it.
        /// </summary>
        private IProgress<double> _progress;
        /// <summary>
        /// Set only after setup completes; if the library is missing, setup throws before this
        /// line, so it is retried on the next call.
        /// </summary>
        private bool _initialised;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void InitProgressBar();

        /// <summary>
        /// The handler ignores msgType; wcharStr is a native wide string that ReadWideString
        /// decodes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void LogMessage(int msgType, IntPtr wcharStr);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void LoadBar(int x, int n);

        public StCubeProg()
        {
            // Any operating system other than Windows and macOS gets the Linux binding.
            if (OperatingSystem.IsWindows())
            {
                _api = new Windows_StCubeProgApi();
            }
            else if (OperatingSystem.IsMacOS())
            {
                _api = new Mac_StCubeProgApi();
            }
            else
            {
                _api = new Linux_StCubeProgApi();
            }

            // Does nothing, because progress is reported only through loadBar.
            _initProgressBar = () => { };
            _logMessage = (type, str) => _log.AppendLine(ReadWideString(str));
            _loadBar = (x, n) =>
            {
                // Skips n of 0 or less, which also avoids dividing by zero; for example, x = 3 and
                // n = 12 reports 25.
                if (n > 0)
                {
                    _progress?.Report(100.0 * x / n);
                }
            };
        }

        public IEnumerable<DfuDeviceListParameters> GetDfuDevices(int vid, int pid)
        {
            // Returns an empty list when the library cannot be loaded.
            return Native(new List<DfuDeviceListParameters>(), null, () =>
            {
                var devices = new List<DfuDeviceListParameters>();
                // A pointer-sized slot that the library fills with the address of its device
                // array; it is zeroed first, so if nothing is written the loop does not run.
                IntPtr slot = Marshal.AllocHGlobal(IntPtr.Size);
                try
                {
                    Marshal.WriteIntPtr(slot, IntPtr.Zero);
                    // The library takes the product id first.
                    int count = _api.GetDfuDeviceList(slot, pid, vid);
                    IntPtr list = Marshal.ReadIntPtr(slot);
                    for (int i = 0; i < count && list != IntPtr.Zero; i++)
                    {
                        // Entries are DfuDeviceInfoSize bytes apart; for example, the third entry
                        // (i = 2) starts 448 bytes in, and its first 10 bytes are usbIndex.
                        var index = Marshal.PtrToStringAnsi(list + i * DfuDeviceInfoSize, UsbIndexLength);
                        // Keeps only the text before the first NUL, so "USB1" followed by padding
                        // becomes "USB1".
                        devices.Add(new DfuDeviceListParameters { usbindex = index.Split('\0')[0] });
                    }

                    // Called only after every usbIndex has been copied into managed strings,
                    // because they are read from the library's list.
                    _api.DeleteInterfaceList();
                }
                finally
                {
                    // The slot comes from AllocHGlobal and is freed even when a native call
                    // throws.
                    Marshal.FreeHGlobal(slot);
                }

                return devices;
            });
        }

        public bool Connect(string usbIndex, out GeneralInfoParameters genInfo)
        {
            // Failure covers both a nonzero result and a missing library; genInfo is then null,
            // and otherwise an empty GeneralInfoParameters.
            bool failed = Native(true, null, () => _api.ConnectDfuBootloader(usbIndex) != 0);
            genInfo = failed ? null : new GeneralInfoParameters();
            return failed;
        }

        public void Disconnect()
        {
            // The dummy int only fits Native's signature; Disconnect returns nothing.
            Native(0, null, () =>
            {
                _api.Disconnect();
                return 0;
            });
        }

        public bool IsConnected()
        {
            // Only a result of exactly 1 counts as connected; a missing library reads as not
            // connected.
            return Native(false, null, () => _api.CheckDeviceConnection() == 1);
        }

        public bool Execute(int address)
        {
            return Native(true, null, () => _api.Execute(address) != 0);
        }

        public string GetLog()
        {
            lock (_lock)
            {
                return _log.ToString();
            }
        }

        public bool ReadFile(string filePath, IList<DfuImageSpec> spec, out DfuImageSet dfuFile)
        {
            // null marks failure here, both for a missing library and for FileOpen returning no
            // file.
            var segments = Native<List<DfuImageData>>(null, null, () =>
            {
                IntPtr file = _api.FileOpen(filePath);
                if (file == IntPtr.Zero)
                {
                    return null;
                }

                try
                {
                    // fileData_C { int Type; int segmentsNbr; segmentData_C* segments; } and
                    // segmentData_C { int address; int size; unsigned char* data; }.
                    var result = new List<DfuImageData>();
                    // segmentsNbr sits at offset 4 and the segments pointer at offset 8, which is
                    // already pointer-aligned on 64-bit because two ints precede it.
                    int count = Marshal.ReadInt32(file, 4);
                    IntPtr seg = Marshal.ReadIntPtr(file, 8);
                    // Each segmentData_C is two ints and a pointer, so entries are 8 + IntPtr.Size
                    // bytes apart: 16 in a 64-bit process, 12 in a 32-bit one.
                    for (int i = 0; i < count; i++, seg += 8 + IntPtr.Size)
                    {
                        int size = Marshal.ReadInt32(seg, 4);
                        var bytes = new byte[size];
                        // The data pointer at offset 8 is copied, size bytes, into a managed array
                        // before FreeFileData releases it.
                        Marshal.Copy(Marshal.ReadIntPtr(seg, 8), bytes, 0, size);
                        result.Add(new DfuImageData(Marshal.ReadInt32(seg), size, bytes));
                    }

                    return result;
                }
                finally
                {
                    _api.FreeFileData(file);
                }
            });

            if (segments == null)
            {
                // On failure dfuFile is an empty set, not null.
                dfuFile = new DfuImageSet();
                return true;
            }

            // The raw segments and the specs go to DfuHexParser; its ImageSet becomes dfuFile and
            // its Parse result is the failure flag.
            var parser = new DfuHexParser(segments, spec.ToList());
            var failed = parser.Parse();
            dfuFile = parser.ImageSet;
            return failed;
        }

        public bool ReadMemory(int address, int size, out DfuImageData data, IProgress<double> progress)
        {
            DfuImageData read = null;
            bool failed = Native(true, progress, () =>
            {
                IntPtr buffer = IntPtr.Zero;
                // buffer receives a library-owned pointer; a zero result that leaves buffer null
                // is also a failure.
                if (_api.ReadMemory((uint)address, ref buffer, (uint)size) != 0 || buffer == IntPtr.Zero)
                {
                    return true;
                }

                var bytes = new byte[size];
                Marshal.Copy(buffer, bytes, 0, size);
                // Freed only after the copy; on any failure read stays null, so data is null.
                _api.FreeLibraryMemory(buffer);
                read = new DfuImageData(address, size, bytes);
                return false;
            });
            data = read;
            return failed;
        }

        /// <summary>
        /// Erases the sectors the data touches, then writes it.
        /// </summary>
        public bool WriteMemory(DfuImageData data, IProgress<double> progress)
        {
            return Native(true, progress, () =>
            {
                // long keeps start + size from overflowing for addresses near int.MaxValue.
                long start = data.Address;
                long end = start + data.Size;
                // Selects every sector that overlaps [start, end). For example, 0x100 bytes at
                // 0x08004000 with 16 KiB sectors from 0x08000000 pick only the sector at
                // 0x08004000, because the one before it ends exactly at start.
                var sectors = ReadLayout().Banks
                    .SelectMany(b => b.Sectors)
                    .Where(s => s.Address < end && s.Address + (long)s.Size > start)
                    .Select(s => s.Index)
                    .ToArray();
                // With an Unknown layout (no banks) or no overlapping sector, nothing is erased
                // and the write still runs; a nonzero erase result stops before writing.
                if (sectors.Length > 0 && _api.SectorErase(sectors, (uint)sectors.Length) != 0)
                {
                    return true;
                }

                return _api.WriteMemory((uint)data.Address, data.Data, (uint)data.Size) != 0;
            });
        }

        public (bool isValid, StorageStructureHi structure) GetMemoryStructure()
        {
            // When the library is missing, the result is false with an Unknown layout, so the
            // structure is still not null.
            return Native((false, new StorageStructureHi { Unknown = true }), null, () =>
            {
                var layout = ReadLayout();
                // isValid is false exactly when ReadLayout came back Unknown.
                return (!layout.Unknown, layout);
            });
        }

        /// <summary>
        /// Reads storageStructure { unsigned banksNumber; deviceBank* banks; }, deviceBank
        /// { unsigned sectorsNumber; bankSector* sectors; } and bankSector { index, size, address }.
        /// Called under the lock.
        /// </summary>
        private StorageStructureHi ReadLayout()
        {
            IntPtr ptr = IntPtr.Zero;
            // A nonzero result or a null pointer gives an Unknown layout with empty Banks, and
            // nothing is freed.
            if (_api.GetStorageStructure(ref ptr) != 0 || ptr == IntPtr.Zero)
            {
                return new StorageStructureHi { Unknown = true };
            }

            try
            {
                // banksNumber is the first 4 bytes; the banks pointer follows at IntPtr.Size, the
                // aligned offset after it.
                var banks = new DeviceBankHi[Marshal.ReadInt32(ptr)];
                IntPtr bank = Marshal.ReadIntPtr(ptr, IntPtr.Size);
                // Each deviceBank is a count padded to pointer size plus a pointer, hence 2 *
                // IntPtr.Size bytes per bank.
                for (int b = 0; b < banks.Length; b++, bank += 2 * IntPtr.Size)
                {
                    var sectors = new BankSectorHi[Marshal.ReadInt32(bank)];
                    IntPtr sector = Marshal.ReadIntPtr(bank, IntPtr.Size);
                    // bankSector is three 4-byte fields, so entries are 12 bytes apart.
                    for (int s = 0; s < sectors.Length; s++, sector += 12)
                    {
                        // The ints are reinterpreted as unsigned, so an address such as 0x80000000
                        // keeps its bit pattern.
                        sectors[s] = new BankSectorHi
                        {
                            Index = (uint)Marshal.ReadInt32(sector),
                            Size = (uint)Marshal.ReadInt32(sector, 4),
                            Address = (uint)Marshal.ReadInt32(sector, 8)
                        };
                    }

                    banks[b] = new DeviceBankHi { Sectors = sectors };
                }

                return new StorageStructureHi { Banks = banks };
            }
            finally
            {
                // Only the top-level pointer goes back to the library; the managed copies made
                // above stay usable afterwards.
                _api.FreeLibraryMemory(ptr);
            }
        }

        /// <summary>
        /// Runs a native call under the lock, with the progress that loadBar reports to. Returns
        /// failure when the library or the function is missing.
        /// </summary>
        private T Native<T>(T failure, IProgress<double> progress, Func<T> call)
        {
            lock (_lock)
            {
                try
                {
                    if (!_initialised)
                    {
                        // Setup runs inside the same try, so a missing library during setup also
                        // yields failure and leaves _initialised false.
                        _api.SetLoadersPath(AppContext.BaseDirectory);
                        _api.SetVerbosityLevel(1);
                        // The pointers come from the delegate fields, which live as long as this
                        // instance.
                        _api.SetDisplayCallbacks(new DisplayCallbacks
                        {
                            initProgressBar = Marshal.GetFunctionPointerForDelegate(_initProgressBar),
                            logMessage = Marshal.GetFunctionPointerForDelegate(_logMessage),
                            loadBar = Marshal.GetFunctionPointerForDelegate(_loadBar)
                        });
                        _initialised = true;
                    }

                    _progress = progress;
                    return call();
                }
                catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
                {
                    _log.AppendLine(e.Message);
                    return failure;
                }
                finally
                {
                    // Cleared even after an exception, so a later loadBar cannot report to a
                    // finished call's progress.
                    _progress = null;
                }
            }
        }

        /// <summary>
        /// wchar_t is UTF-16 on Windows and UTF-32 elsewhere.
        /// </summary>
        private static string ReadWideString(IntPtr str)
        {
            // A null pointer becomes an empty log line.
            if (str == IntPtr.Zero)
            {
                return string.Empty;
            }

            if (OperatingSystem.IsWindows())
            {
                return Marshal.PtrToStringUni(str);
            }

            var text = new StringBuilder();
            // Reads 4-byte code points until a zero one; ConvertFromUtf32 turns a code point above
            // 0xFFFF into a surrogate pair, so 0x1F600 appends two chars.
            for (int i = 0, c; (c = Marshal.ReadInt32(str, i * 4)) != 0; i++)
            {
                text.Append(char.ConvertFromUtf32(c));
            }

            return text.ToString();
        }
    }
}
