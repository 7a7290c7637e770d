/*
 * Runs device firmware updates. Program checks a running device over its command link and compares
 * the application image in an image set with the device's platform. It then switches the device
 * into DFU mode and flashes the selected images. DfuRawProgram and DfuRawRead skip the command
 * link and work only through the DFU connection. Each public method checks its arguments when
 * called, then defers its work into an observable that runs on the injected scheduler. ExecuteDfu
 * is the shared path: it connects a DfuProgrammer through DfuProgrammerFactory, passes it to a
 * callback and disposes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Formats.Cbor;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using customizerDriversLib.Cbor;
using customizerDriversLib.Dfu.Image;
using customizerDriversLib.Dfu.Responses;
using customizerDriversLib.Entry.Commands;
using customizerDriversLib.Entry.Commands.Ascii;
using customizerDriversLib.Entry.DeviceConnect;
using customizerDriversLib.Entry.Metadata;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Cbor.Headers;
using customizerDriversLib.Protocol.Responses.Errors;
using customizerDriversLib.Responses;

namespace customizerDriversLib.Dfu
{
    public class DeviceProgrammer
    {
        private const int DfuPollTickMs = 100;
        private const int DfuConnectTimeoutSeconds = 60;
        /// <summary>
        /// The connect timeout is counted in poll ticks: 60 s * 1000 / 100 ms gives 600 ticks,
        /// which are passed to DfuProgrammerFactory.Connect.
        /// </summary>
        private static readonly int DfuConnectTimeoutTicks = (DfuConnectTimeoutSeconds * 1000) / DfuPollTickMs;

        /// <summary>
        /// May be null. Only Program and WaitForDevice use it, so the raw DFU methods still work
        /// without a command link.
        /// </summary>
        private readonly IDeviceLink _deviceLink;
        private readonly IDfuDeviceConnection _connection;
        private readonly IScheduler _scheduler;

        public DeviceProgrammer(IDeviceLink cmdLink, IDfuDeviceConnection connection, IScheduler scheduler)
        {
            this._deviceLink = cmdLink;
            this._connection = connection;
            this._scheduler = scheduler;
        }

        /// <summary>
        /// Argument checks throw at call time, before anyone subscribes. The rest runs lazily when
        /// the returned observable is subscribed. Most failures come back as a
        /// DeviceProgrammerErrResp value rather than as an exception, while a cancelled token
        /// throws instead.
        /// </summary>
        public IObservable<IResponse> Program(ICollection<DfuImageSpec> currentSpec, DfuImageSet file, ICollection<DfuImageType> mask, IProgress<double> progress, CancellationToken token)
        {
            if(this._deviceLink == null)
            {
                throw new InvalidOperationException("A valid deviceLink must be passed into the contructor to use this method.");
            }

            if(currentSpec == null)
            {
                throw new ArgumentNullException(nameof(currentSpec));
            }

            if(file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            if(mask == null)
            {
                throw new ArgumentNullException(nameof(mask));
            }

            if(mask.Count == 0)
            {
                throw new ArgumentException("mask must contain at least one item", nameof(mask));
            }

            return Observable.FromAsync<IResponse>(async () =>
            {
                if(!file.IsValid)
                {
                    return new DeviceProgrammerErrResp(DeviceProgrammerError.ImageSetInvalid);
                }

                token.ThrowIfCancellationRequested();

                // Sends the identification command every 100 ms, up to 50 times. The device
                // therefore has about five seconds to answer before NoDevice is returned.
                if(!await WaitForDevice(DfuPollTickMs, 50).ToTask())
                {
                    return new DeviceProgrammerErrResp(DeviceProgrammerError.NoDevice);
                }

                // The HeaderAddress and HeaderSize of this current application entry are later
                // passed to ExecuteDfu for the factory connect.
                var currentAppSpec = currentSpec.FirstOrDefault(s => s.Type == DfuImageType.Application);
                if (currentAppSpec == null)
                {
                    return new DeviceProgrammerErrResp(DeviceProgrammerError.NoAppInCurrentSpec);
                }

                var headerResp = await this._deviceLink.ExecuteCommand(new ReadAppHeaderCmd());
                if(headerResp is not AppHeaderResp header)
                {
                    return new DeviceProgrammerErrResp(DeviceProgrammerError.ReadAppHeaderFail, headerResp);
                }

                var appImage = file.Find(DfuImageType.Application);
                if (appImage == null)
                {
                    return new DeviceProgrammerErrResp(DeviceProgrammerError.NoAppInImageSet);
                }

                // Rejects the set when the platform in the new application image's firmware header
                // differs from the PlatformId the running device reports. This check happens
                // before the device is switched into DFU mode.
                if (appImage.Metadata.GetMetadata<IFwHeaderMetadata>(null).ImgPlatform != header.PlatformId)
                {
                    return new DeviceProgrammerErrResp(DeviceProgrammerError.ImageSetIncompatible);
                }

                token.ThrowIfCancellationRequested();

                // DFU mode is entered only after every earlier check has passed, so a rejected
                // image set leaves the device in its current state.
                var enterResp = await this._deviceLink.ExecuteCommand(new EnterDfuCmd());
                if(enterResp is not EnterDfuResp)
                {
                    return new DeviceProgrammerErrResp(DeviceProgrammerError.ErrorEnteringDfuMode, enterResp);
                }

                // The device's platform and firmware version, plus the current header location, go
                // to the factory connect. Any response whose Error is not NoError is returned
                // unchanged, whether it came from connecting or from programming.
                if(await ExecuteDfu(header.Platform, header.FirmwareVersion, currentAppSpec.HeaderAddress, currentAppSpec.HeaderSize, (p) => DfuProgHelper(p, file, mask, progress, token)).ToTask() is var res && res.Error != ResponseError.NoError)
                {
                    return res;
                }

                return new NoErrorResp();
            }, this._scheduler);
        }

        /// <summary>
        /// Unlike Program, this method uses no command link and does no platform check. It connects
        /// through the DFU connection with null platform, version and header values.
        /// </summary>
        public IObservable<IResponse> DfuRawProgram(DfuImageSet file, ICollection<DfuImageType> mask, IProgress<double> progress, CancellationToken token)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            if (mask == null)
            {
                throw new ArgumentNullException(nameof(mask));
            }

            if (mask.Count == 0)
            {
                throw new ArgumentException("mask must contain at least one item", nameof(mask));
            }

            return Observable.FromAsync<IResponse>(async () =>
            {
                // Counts the entries of the DFU connection. With two or more present, the call
                // returns MultipleDevices without connecting.
                if(this._connection.Count() > 1)
                {
                    return new DeviceProgrammerErrResp(DeviceProgrammerError.MultipleDevices);
                }

                if(await this.ExecuteDfu(null, null, null, null, async (p) => await DfuProgHelper(p, file, mask, progress, token)).ToTask() is var res && res.Error != ResponseError.NoError)
                {
                    return res;
                }

                return new NoErrorResp();
            }, this._scheduler);
        }

        /// <summary>
        /// Reads each spec's address range from the device and builds a DfuImage with its parsed
        /// header. The result is null when several devices are present, when connecting fails or
        /// when the first read fails.
        /// </summary>
        public IObservable<ICollection<DfuImage>> DfuRawRead(ICollection<DfuImageSpec> spec, CancellationToken? token)
        {
            if (spec == null)
            {
                throw new ArgumentNullException(nameof(spec));
            }

            if (spec.Count == 0)
            {
                throw new ArgumentException("spec must contain at least one item", nameof(spec));
            }

            return Observable.FromAsync(async () => {
                List<DfuImage>? retList = null;
                if(this._connection.Count() > 1)
                {
                    return retList;
                }

                token?.ThrowIfCancellationRequested();

                var factory = new DfuProgrammerFactory(this._connection, this._scheduler, DfuPollTickMs);
                if(await factory.Connect(null, null, DfuConnectTimeoutTicks, null, null).ToTask() is DfuProgrammerFactoryResp res)
                {
                    using(var prog = res.Programmer)
                    {
                        foreach(var imageSpec in spec)
                        {
                            token?.ThrowIfCancellationRequested();

                            // Any result other than DfuImageData ends the loop. Images read before
                            // that stay in the list and are returned.
                            if(await prog.Read(imageSpec.StartAddress, imageSpec.Size).ToTask() is DfuImageData data)
                            {
                                if(retList == null)
                                {
                                    retList = new List<DfuImage>();
                                }

                                // The header is searched only within the data just read. Value
                                // throws if the spec has no header address or size, so every spec
                                // must carry both.
                                var header = GetHeader(new List<DfuImageData> { data }, imageSpec.HeaderAddress.Value, imageSpec.HeaderSize.Value);
                                retList.Add(DfuImageHelpers.Create(new List<DfuImageData> { data }, header, imageSpec));
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }

                return retList;
            }, this._scheduler);
        }

        /// <summary>
        /// A programmer created by a successful connect is disposed when dfuFunc's task completes,
        /// even if it throws. A connect result of any other type is returned as the response.
        /// </summary>
        private IObservable<IResponse> ExecuteDfu(int? platform, string? firmwareVersion, int? headerAddress, int? headerSize, Func<DfuProgrammer, Task<IResponse>> dfuFunc)
        {
            return Observable.FromAsync(async () => {
                var factory = new DfuProgrammerFactory(this._connection, this._scheduler, DfuPollTickMs);
                var connectResp = await factory.Connect(platform, firmwareVersion, DfuConnectTimeoutTicks, headerAddress, headerSize).ToTask();
                if(connectResp is DfuProgrammerFactoryResp res)
                {
                    using(var prog = res.Programmer)
                    {
                        return await dfuFunc(prog);
                    }
                }

                return connectResp;
            }, this._scheduler);
        }

        /// <summary>
        /// Progress is split over every image in the set by byte size, each with an equal weight of
        /// 1.0. Each masked image takes the next progress operation in turn. Images are programmed
        /// in mask order, and the first missing image or failed program stops the run with a
        /// DfuImageSetProgRespErr naming that image type.
        /// </summary>
        private static async Task<IResponse> DfuProgHelper(DfuProgrammer prog, DfuImageSet file, ICollection<DfuImageType> mask, IProgress<double>? progress, CancellationToken token)
        {
            var byteSize = new List<int>();
            var weights = new List<double>();
            for(int i=0;i<file.Images.Count;i++)
            {
                byteSize.Add(file.Images[i].GetSize());
                weights.Add(1.0f);
            }
            var progressHandler = new DfuProgrammerProgress(byteSize, weights, progress);

            token.ThrowIfCancellationRequested();
            foreach (var imageType in mask)
            {
                var image = file.Find(imageType);
                if (image == null)
                {
                    var imgSetResp = new DfuImageSetProgRespErr(DfuImageSetProgramError.NoImageFound, imageType);
                    progressHandler.Finished();
                    return imgSetResp;
                }

                var progOp = progressHandler.GetNextOp();
                var resp = await prog.ProgramDevice(image, progOp, token).ToTask();
                if (resp.Error != ResponseError.NoError)
                {
                    var imgSetResp = new DfuImageSetProgRespErr(DfuImageSetProgramError.ProgramError, imageType, resp);
                    progressHandler.Finished();
                    return imgSetResp;
                }
            }

            token.ThrowIfCancellationRequested();
            // A true result from PutInNormalMode is treated as failure here and reported as
            // PutDfuDeviceInNormalModeErr.
            if (await prog.PutInNormalMode().ToTask())
            {
                var normalModeErr = new PutDfuDeviceInNormalModeErr();
                progressHandler.Finished();
                return normalModeErr;
            }

            // Finished is called on each path that returns a response, including the error returns
            // above.
            progressHandler.Finished();
            return new NoErrorResp();
        }

        /// <summary>
        /// Each Interval tick becomes one identification command, and Concat runs these commands
        /// one after another. Take limits the stream to tries answers. FirstOrDefaultAsync yields
        /// true on the first success, or false when every answer fails. For example, 100 ms and 50
        /// tries gives up after the fiftieth failed answer.
        /// </summary>
        private IObservable<bool> WaitForDevice(int interval, int tries)
        {
            return Observable.Concat(Observable.Select(Observable.Interval(TimeSpan.FromMilliseconds(interval), this._scheduler), (r) =>
            {
                return Observable.FromAsync(async (_) => {
                    // CancellationToken.None means the caller's token does not interrupt a poll.
                    // Program checks cancellation only after the wait has finished.
                    var resp = await this._deviceLink.ExecuteCommand(new IdnAsciiCmd(), CancellationToken.None);
                    return resp.Error == ResponseError.NoError;
                }, this._scheduler);
            })).Take(tries, this._scheduler).FirstOrDefaultAsync(r => r);
        }

        /// <summary>
        /// Takes size bytes at address from the data and decodes the first matching piece as CBOR
        /// into a firmware header. Returns null when no piece covers the range, or when decoding
        /// raises InvalidOperationException or CborContentException.
        /// </summary>
        private static IFwHeaderMetadata? GetHeader(List<DfuImageData> dataToSearch, int address, int size)
        {
            IFwHeaderMetadata? retVal = null;
            var headerData = ImageDataSplitter.SearchAndSplit(dataToSearch, address, size);
            if(headerData.Count > 0)
            {
                try
                {
                    var cbor = new CborLib();
                    retVal = (IFwHeaderMetadata)HeaderRespFactory.Create(cbor.Process(headerData.First().Data));
                }
                catch(Exception e) when (e is InvalidOperationException || e is CborContentException)
                {
                    retVal = null;
                }
            }

            return retVal;
        }
    }
}
