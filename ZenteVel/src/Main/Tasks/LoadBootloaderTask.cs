/*
 * A task that decides whether a bootloader image must be added when a device moves from its
 * current identity and app version to a target one, and loads the image if so. Start looks up the
 * required bootloader entries in the firmware manifest for both sides. Only when the current side
 * has none and the target side has exactly one does it open that entry's DFU file, parse it as a
 * normal bootloader image, check that it is valid and hand it to the image handler. Each return
 * path sets the result and raises Finished exactly once.
 */
using System.Collections.Generic;
using ZenteVel.Tasks;
using ZenteVel.Devices;
using customizerLib;
using ZenteVel.Package.Manifest;
using customizerDriversLib.Dfu;
using ZenteVel.Logging;
using ZenteVel.GeneralUtilities;
using ZenteVel.DFU;
using System.Threading;
using System.IO;
using customizerDriversLib.Dfu.Image.Parsers;
using customizerDriversLib.Entry.Metadata;

namespace ZenteVel.Main.Tasks
{
    public class LoadBootloaderTask : TaskBase, ITaskProgress
    {
        #region Fields

        /// <summary>
        /// Receives the bootloader image when one is needed; nothing else is written to it.
        /// </summary>
        private readonly ImageHandler _ImageHandler;
        private readonly DeviceIdent _CurrentDeviceId;
        private readonly CVersion _CurrentVersion;
        private readonly DeviceIdent _TargetDeviceId;
        private readonly CVersion _TargetVersion;
        private readonly FwManifestMng _FirmwareMng;

        /// <summary>
        /// Stays 0 unless the image is loaded, when it jumps straight to 100; the skip and error
        /// paths leave it at 0.
        /// </summary>
        private int _Progress;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadBootloaderTask" /> class.
        /// </summary>
        /// <param name="CurrentId">The current id.</param>
        /// <param name="CurrentVersion">The current version.</param>
        /// <param name="TargetId">The target id.</param>
        /// <param name="TargetVersion">The target version.</param>
        /// <param name="FirmwareMng">The firmware MNG.</param>
        /// <param name="ImageHandler">The image handler.</param>
        public LoadBootloaderTask(DeviceIdent CurrentId, CVersion CurrentVersion, DeviceIdent TargetId, CVersion TargetVersion, 
            FwManifestMng FirmwareMng, ImageHandler ImageHandler)
        {
            _CurrentDeviceId = CurrentId;
            _CurrentVersion = CurrentVersion;
            _TargetDeviceId = TargetId;
            _TargetVersion = TargetVersion;
            _FirmwareMng = FirmwareMng;
            _ImageHandler = ImageHandler;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts the specified task.
        /// </summary>
        /// <param name="Source">The source.</param>
        /// <param name="Token">The token.</param>
        public override void Start(ITask Source, CancellationToken Token)
        {
            Log.Logger.LogEvent(LogEventType.Error, 0, "LoadBootloaderTask>Start: starting task execution.");

            _Cancel = Token;

            _Result = TaskResult.InProgress;
            // A token that is already cancelled ends the task with UserCancelled before any
            // manifest lookup.
            if(_Cancel.IsCancellationRequested)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "LoadBootloaderTask>Start: User Cancelled.");

                _Error = KnownError.UserCancelled;
                _Result = TaskResult.Error;
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            // Each lookup asks for the required bootloader firmware for a device key, qualified by
            // the app firmware at that side's version, so the answer can differ between the two
            // versions.
            List<FwManifestFindRetVal> currentBootloaderInstall = _FirmwareMng.Find(FwType.Bootloader, _CurrentDeviceId.Key, InstallType.Required,
                                                                                        new DeviceFwSpecs(_CurrentDeviceId.Key, FwType.App, _CurrentVersion));
            List<FwManifestFindRetVal> targetBootloaderInstall = _FirmwareMng.Find(FwType.Bootloader, _TargetDeviceId.Key, InstallType.Required,
                                                                                        new DeviceFwSpecs(_TargetDeviceId.Key, FwType.App, _TargetVersion));

            // More than one matching bootloader on either side is ambiguous and ends the task with
            // error 3052.
            if(currentBootloaderInstall.Count > 1
                || targetBootloaderInstall.Count > 1)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "LoadBootloaderTask>Start: Error: More than one bootloader firmware found.");
                _Error = 3052;
                _Result = TaskResult.Error;
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            // Checking only the first entry for IsError is enough, because the previous check
            // leaves at most one entry per side; an error ends the task with 3050.
            if ((currentBootloaderInstall.Count > 0 && currentBootloaderInstall[0].IsError)
                || (targetBootloaderInstall.Count > 0 && targetBootloaderInstall[0].IsError))
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "LoadBootloaderTask>Start: Error: No revision in firmware but check has a revision.");
                _Error = 3050;
                _Result = TaskResult.Error;
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            bool bootloaderReq = false;
            // Examples: current 0 and target 1 loads the bootloader; current 1 and target 1,
            // current 1 and target 0, or 0 on both sides skips it and finishes successfully.
            if (currentBootloaderInstall.Count == 0
                && targetBootloaderInstall.Count == 1)
            {
                bootloaderReq = true;
            }

            if (!bootloaderReq)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "LoadBootloaderTask>Start: No bootloader required. Skipping loading bootloader.");
                _Result = TaskResult.Finished;
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            Stream dfuFile;
            // Index 0 exists here because bootloaderReq is true only when the target list has
            // exactly one entry.
            dfuFile = targetBootloaderInstall[0].FwManifestDef.DfuFile.OpenSync();

            // finalImage stays null if the file did not open or if parsing did not assign it, and
            // the validity check below turns that into error 3040.
            DfuImage finalImage = null;
            if (dfuFile != null)
            {
                using (DfuFileParser parser = new DfuFileParser(dfuFile, DfuImageType.NormalBootloader))
                {
                    if (!parser.Parse())
                    {
                        finalImage = parser.Image;
                    }
                }
            }

            // A missing stream is reported as 3055 before the image check, so it is not confused
            // with an invalid image.
            if (dfuFile == null)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "LoadBootloaderTask>Start: Error obtaining bootloader.");
                _Error = 3055;
                _Result = TaskResult.Error;
                OnUpdate(TaskUpdateType.Finished);
                return;
            }
            
            if (finalImage == null || !finalImage.IsValid)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "LoadBootloaderTask>Start: Bootloader found but validation of the dfu image failed.");
                _Error = 3040;
                _Result = TaskResult.Error;
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            //Add the dfu image
            _ImageHandler.AddBootloaderImage(finalImage);

            _Progress = 100;
            _Result = TaskResult.Finished;
            OnUpdate(TaskUpdateType.Finished);
        }

        /// <summary>
        /// returns if the task has progress.
        /// </summary>
        public bool HasProgress()
        {
            // Always true, so callers may poll GetProgress for this task.
            return true;
        }

        /// <summary>
        /// Gets the progress.
        /// </summary>
        public int GetProgress()
        {
            return _Progress;
        }
        #endregion
    }
}
