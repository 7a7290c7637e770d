/*
 * Adapts a DeviceProgrammer to the IDfuProgramTask interface that Dfu.Program drives. The factory
 * builds a programmer from the default device configuration, and Start runs a raw download of the
 * image set, reports progress as whole percents, and turns the driver response into an
 * EFirmwareDownloadStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

using Err = customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Dfu;
using RapidCoreDriverLib.Device.Dfu;
using customizerDriversLib.Entry;
using customizerDriversLib.Entry.DeviceConnect;
using customizerDriversLib.Entry.Metadata;
using customizerDriversLib.Protocol.Responses.Errors;

namespace ZenteVel.DFU
{
	public class RawProgFactory : IDfuProgrammerFactory
	{
		/// <summary>
		/// A fresh DriverMain and programmer are built on every call, so no device connection is
		/// shared between downloads.
		/// </summary>
		public IDfuProgramTask LoadFirmware(DfuImageSet imageSet, TaskStatusAndControl progressAndCancelation)
		{
			return new RawProgrammer((new DriverMain(new DeviceConfigBuilder().Default().Build()).GetProgrammer(null)),
					imageSet, progressAndCancelation);
		}

	}

    /// <summary>
    /// Programming can only happen with the Bootloader.
    /// </summary>
    public class RawProgrammer : RapidCoreDriverLib.Device.Dfu.IDfuProgramTask
    {
        private readonly DeviceProgrammer _programmer;
        private readonly DfuImageSet _imageSet;
        private readonly TaskStatusAndControl _taskStatusAndControl;

        public RawProgrammer(DeviceProgrammer programmer, DfuImageSet imageSet, TaskStatusAndControl status)
        {
            _programmer = programmer;
            _imageSet = imageSet;
            _taskStatusAndControl = status;
        }

        /// <summary>
        /// The mask follows the image order ImageHandler produces: one image means the application
        /// alone, and two mean bootloader then application. Any other count yields an empty mask.
        /// </summary>
        private List<DfuImageType> GetMask()
        {
            var retVal = new List<DfuImageType>();
            if (_imageSet.Images.Count == 1)
            {
                retVal = new List<DfuImageType>() { DfuImageType.Application };
            }
            else if (_imageSet.Images.Count == 2)
            {
                retVal = new List<DfuImageType>() { DfuImageType.NormalBootloader, DfuImageType.Application };
            }
            return retVal;
        }

        /// <summary>
        /// Progress&lt;double&gt; posts its reports to the synchronization context present when it
        /// is constructed, so status updates arrive on the context of whoever calls Start.
        /// </summary>
        public Task<EFirmwareDownloadStatus> Start()
        {
            // Lambda transforming the progress from double to int.
            IProgress<double> progressObj = new Progress<double>(
                moreProgress => {
                    // Convert.ToInt32 rounds to the nearest value with ties to even, so 42.5
                    // becomes 42 and 43.5 becomes 44.
                    _taskStatusAndControl.UpdateProgress(Convert.ToInt32(moreProgress));
                }
            );

            // Any response error other than NoError is reported as WriteError. If the observable
            // faults, reading r.Result throws, the returned task faults, and Dfu.Program catches
            // that as an AggregateException.
            return _programmer.DfuRawProgram(_imageSet, GetMask(),
                    progressObj, CancellationToken.None).ToTask().ContinueWith<EFirmwareDownloadStatus>(
						r => (r.Result.Error == ResponseError.NoError) ? EFirmwareDownloadStatus.NoError : EFirmwareDownloadStatus.WriteError);
		}
	}

}
