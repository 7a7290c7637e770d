using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Dfu.Responses;
using customizerDriversLib.Responses;
using customizerDriversLib.Interop.Stm32CubeProgrammer;

namespace customizerDriversLib.Dfu
{
    /// <summary>
    /// Performs firmware programming (upgrades) onto a DFU mode device connected.
    /// </summary>
    /// <remarks>
    /// Programming, reading and mode changing are not thread safe, do not call at the same time.
    /// </remarks>
    public class DfuProgrammer : IDisposable
    {
        private readonly IDfuDeviceConnection _connection;
        private readonly IScheduler _scheduler;
        private readonly DfuDeviceListParameters _deviceParams;
        private readonly GeneralInfoParameters _dfuParams;
        private readonly StorageStructureHi _storageStructure;

        private bool _isDisposed = false;

        /// <summary>
        /// Default constructor requiring the device to program, device of handling observables, device info and mode paramters.
        /// </summary>
        /// <param name="connection">The programming device.</param>
        /// <param name="scheduler">Device of handing observable scheduling.</param>
        /// <param name="deviceParams">Device information parameters.</param>
        /// <param name="dfuParams">DFU mode programming parameters.</param>
        /// <param name="storageStructure">Flash mapping.</param>
        /// <exception cref="ArgumentNullException">Thrown when connection or scheduler is null.</exception>
        public DfuProgrammer(IDfuDeviceConnection connection, DfuDeviceListParameters deviceParams, GeneralInfoParameters dfuParams, StorageStructureHi storageStructure, IScheduler scheduler)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));

            _deviceParams = deviceParams;
            _dfuParams = dfuParams;
            _storageStructure = storageStructure;
        }

        public DfuDeviceListParameters DeviceInfo => _deviceParams;

        public GeneralInfoParameters DfuParams => _dfuParams;
        /// <summary>
        /// Programs the device with a valid DFU file.
        /// </summary>
        /// <param name="file">DFU file to program.</param>
        /// <param name="progress">Provides the current operation progress as a percent.</param>
        /// <param name="cancel">Cancels the programming operation.</param>
        /// <returns>ProgramResp class</returns>
        /// <exception cref="OperationCanceledException">Thrown when the cancellation token is invoked.</exception>
        public IObservable<IResponse> ProgramDevice(DfuImage file, IProgress<double> progress, CancellationToken cancel)
        {
            // Defer with Start runs the whole sequence on the given scheduler once per
            // subscription. A cancellation exception arrives as OnError, while other failures are
            // returned as error responses.
            return Observable.Defer(() => Observable.Start<IResponse>(() =>
            {
                cancel.ThrowIfCancellationRequested();

                if (!file.IsValid)
                {
                    return new DfuImageProgRespErr(DfuImageProgramError.InvalidImage);
                }

                if (!_connection.IsConnected())
                {
                    return new DfuImageProgRespErr(DfuImageProgramError.ProgNotConnected);
                }

                // Single-segment images can be programmed directly.
                // Multi-segment images are translated so bytes align to sectors.
                if (_storageStructure.Unknown && file.Data.Count > 1)
                {
                    // Without a known layout the translator cannot merge segments, so only a
                    // single-segment image may go ahead.
                    return new DfuImageProgRespErr(DfuImageProgramError.UnknownFlashLayoutProtection);
                }

                var translator = new DfuImageSectorTranslator(_storageStructure);
                var translatedFile = translator.Translate(file);

                // Create weights based on operational progress and the total segment sizes.
                // Read progress: size weighted by 0.25
                // Write progress: size weighted by 1.0
                // Verify progress: size weighted by 0.25
                var sizes = new List<int>();
                // One size list per phase, in the same order as GetNextOp is called below: all
                // reads, then all writes, then all verifies.
                sizes.AddRange(translatedFile.Data.Select(r => r.Size));
                sizes.AddRange(translatedFile.Data.Select(r => r.Size));
                sizes.AddRange(translatedFile.Data.Select(r => r.Size));

                // Example: one 1000-byte segment gives weighted sizes 250, 1000 and 250 out of
                // 1500. Reading therefore ends at about 16.7% and writing at about 83.3%.
                var weights = new List<double>();
                weights.AddRange(translatedFile.Data.Select(r => 0.25)); // Read
                weights.AddRange(translatedFile.Data.Select(r => 1.0));   // Write
                weights.AddRange(translatedFile.Data.Select(r => 0.25)); // Verify

                var internalProgress = new DfuProgrammerProgress(sizes, weights, progress);

                //
                // Do Read: Prepares the original image for writing differences.
                //
                var originalData = new List<DfuImageData>(translatedFile.Data.Count);
                cancel.ThrowIfCancellationRequested();
                foreach (DfuImageData d in translatedFile.Data)
                {
                    // A true result from ReadMemory is handled as a failure. The current flash
                    // content is needed to decide which segments to write.
                    if (_connection.ReadMemory(d.Address, d.Size, out var rd, internalProgress.GetNextOp()))
                    {
                        return new DfuImageProgRespErr(DfuImageProgramError.WriteRequiredRead);
                    }

                    cancel.ThrowIfCancellationRequested();
                    originalData.Add(rd);
                }

                cancel.ThrowIfCancellationRequested();
                int originalDataIndex = 0;
                foreach (DfuImageData d in translatedFile.Data)
                {
                    // Taken before the comparison so that progress still advances for segments
                    // that are left unwritten.
                    var progressOp = internalProgress.GetNextOp();

                    // Short-circuit: WriteMemory runs only when the flash content differs, and its
                    // true result is treated as a failure.
                    if (!d.Verify(originalData[originalDataIndex]) && _connection.WriteMemory(d, progressOp))
                    {
                        return new DfuImageProgRespErr(DfuImageProgramError.Write);
                    }

                    originalDataIndex++;
                }

                //
                // Do Write Verification: Reads back what was just written for file comparison.
                //
                cancel.ThrowIfCancellationRequested();
                var verifyDownloadFile = new List<DfuImageData>(translatedFile.Data.Count);
                foreach (DfuImageData d in translatedFile.Data)
                {
                    if (_connection.ReadMemory(d.Address, d.Size, out var rd, internalProgress.GetNextOp()))
                    {
                        return new DfuImageProgRespErr(DfuImageProgramError.VerifyRead);
                    }

                    cancel.ThrowIfCancellationRequested();
                    verifyDownloadFile.Add(rd);
                }

                // Compare the original data to what was just written.
                var verifyFile = translatedFile.CreateNew(verifyDownloadFile);
                // Compares segment by segment in order. Address, size and bytes must all match.
                if (!translatedFile.Verify(verifyFile))
                {
                    return new DfuImageProgRespErr(DfuImageProgramError.Verify);
                }

                internalProgress.Finished();

                return new NoErrorResp();
            }, _scheduler));
        }

        /// <summary>
        /// Changes the DFU mode into normal operating mode.
        /// </summary>
        /// <returns>Boolean indication if successful.</returns>
        public IObservable<bool> PutInNormalMode()
        {
            return Observable.Defer(() => Observable.Start(() =>
            {
                return _connection.Execute(0x08000000);
            }, _scheduler));
        }

        #region Utility Functions

        /// <summary>
        /// Reads the specified page address and size in one operation.
        /// </summary>
        /// <param name="startAddress">Page address to read from.</param>
        /// <param name="size">Number of bytes to read.</param>
        /// <returns>Byte array of requested size and from the page address, or null when the read failed.</returns>
        public IObservable<DfuImageData> Read(int startAddress, int size)
        {
            // Runs on Observable.Start's default scheduler rather than the one given to the
            // constructor, and passes no progress.
            return Observable.Defer(() => Observable.Start(() =>
            {
                return _connection.ReadMemory(startAddress, size, out var response, null) ? null : response;
            }));
        }

        #endregion

        #region Dispose

        ~DfuProgrammer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                // The connection is the one the factory scanned with, so disconnecting here frees
                // it for the next Connect scan. The finalizer does the same.
                _connection?.Disconnect();

                _isDisposed = true;
            }
        }

        #endregion
    }
}
