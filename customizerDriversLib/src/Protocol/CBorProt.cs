using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using customizerDriversLib.Buffer;
using customizerDriversLib.Cbor;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Tasks;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol
{
    /// <summary>
    /// Support two types of communication - ASCII and Cbor packets. 
    /// Outside code sets the type of communication using customizerDrivers.ProcessFeatureOperation() function.
    /// Default type of communication is ASCII.
    /// Cbor packages are detected by parsing the received packet and checking if the parsing process was successful.
    /// </summary>
    public class CBorProt
    {
        private readonly IObservable<DeviceMode> _desiredDeviceMode;
        private readonly IScheduler _scheduler;

        public CBorProt(IObservable<DeviceMode> desiredDeviceMode, IScheduler scheduler)
        {
            _desiredDeviceMode = desiredDeviceMode ?? throw new ArgumentNullException(nameof(desiredDeviceMode));
            _scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
        }

        /// <summary>
        /// Main function of the CBorProt. 
        /// It receives raw bytes from the device, based on the type of communication (ascii or cbor) convert that into response message; all in the form of IObservable that
        /// can be used by caller to optional process messages.
        /// </summary>
        public IObservable<IResponse> Start(IBuffer buffer)
        {
            if (buffer is null) throw new ArgumentNullException(nameof(buffer));

            // The first connection carries raw byte chunks. The second already carries responses
            // and is merged in unchanged.
            var (bufferConn, responseConn) = buffer.GetConnections();
            //These are observables that: 
            //1. for every value accepted stores it and outputs immediately to all minions
            //2. All stored values are output when subscribing again and then they continue to be outputted based on the state of the original
            //   sequence

            _desiredDeviceMode.Subscribe(x =>
            {
                Console.WriteLine($"~~~~~~~~~~ Current desired device mode is {x}.");
            });

            // Pairs each desired mode with the one before it, seeded with (ASCII, ASCII), so the
            // result is true only when the mode changes. For example, ASCII then CBOR gives
            // (ASCII, CBOR), which is true; a repeated CBOR gives (CBOR, CBOR), which is false.
            var switchDeviceModeRequest = _desiredDeviceMode.Scan(Tuple.Create(DeviceMode.ASCII, DeviceMode.ASCII),
                (acc, current) => Tuple.Create(acc.Item2, current))
                .Publish().RefCount()
                .Select(vals => vals.Item1 != vals.Item2)
                .Replay(1, _scheduler).RefCount();

            // Emits the current desired mode together with whether it was a change, each time
            // either side updates.
            var deviceModeAndSwitchInfoRequest = _desiredDeviceMode
                .CombineLatest(switchDeviceModeRequest);

            // Seeded with (ASCII, false) because WithLatestFrom drops source values until the
            // other side has emitted. Without the seed, bytes arriving before any mode is set
            // would be lost. Replay(1) keeps only the latest state.
            var latestStateRequest = Observable.Return((DeviceMode.ASCII, false), _scheduler)
                .Concat(deviceModeAndSwitchInfoRequest)
                .Replay(1, _scheduler).RefCount();


            // Chunks separated by at least 100 ms of silence are grouped and joined into one
            // message. Every message is then paired with the mode state current at that moment.
            var responseFromDevice = ConcatListOfBytesObs(
                    GapsBetweenBufferObs(bufferConn, TimeSpan.FromMilliseconds(100)) //200 was too much for 9 seconds test
                    .Publish()
                    .RefCount())
                .Publish()
                    .RefCount()
                .WithLatestFrom(latestStateRequest) //slightly wineing on the fact we are not taking latest requests but rather 
                                                    //adjacent requests in the flow. Would be better to order by time of receiving the piece
                                                    //of message instead of be greedy to switch mode if request is for changing the device mode.
                .Publish()
                .RefCount()
                .Select(vals =>
                {
                    var bytesFromDevice = vals.Item1;
                    // A pending mode change forces a CBOR attempt, in either direction. If parsing
                    // then fails, the bytes fall back to ASCII handling below.
                    var requestedMode = vals.Item2.Item2 ? DeviceMode.CBOR : vals.Item2.Item1;

                    var receivedString = StrUtil.ByteArrayToString(bytesFromDevice);
                    IResponse response = null;

                    if (requestedMode == DeviceMode.CBOR)
                    {
                        //parse bytes as CBOR, that will give main dictionary with one entry containing dictionary with labels defined by the removeCustomizerProt document
                        var parsingWasSuccessful = true;
                        var cborLib = new CborLib();
                        Dictionary<string, object> matchTree = null;
                        try
                        {
                            // Any exception from the decoder is taken to mean the bytes are not
                            // CBOR.
                            matchTree = cborLib.Process(bytesFromDevice);
                        }
                        catch (Exception e)
                        {
                            //failure of parsing
                            parsingWasSuccessful = false;
                        }

                        if (!parsingWasSuccessful)
                        {
                            //Cbor parsing failed because the response is ASCII; probably device has NACK-ed and set back to ASCII mode
                            response = RespFactory.CreateAsciiResponse(bytesFromDevice);
                        }
                        else
                        {
                            //parsing was successful
                            if (cborLib.Error)
                            {
                                //error happened while parsing the cbor message
                                response = new Responses.Errors.InvalidCborRxErrorResp(matchTree);
                            }
                            else
                            {
                                // Exceptions from the factory are turned into a debug response. An
                                // exception thrown inside Select would end the whole stream with
                                // OnError.
                                try
                                {
                                    response = RespFactory.CreateCborResponse(matchTree);
                                }
                                catch (Exception ex)
                                {
                                    response = new Responses.Errors.Debug.DebugProcessCborTreeCrash(matchTree, ex);
                                }
                            }
                        }
                    }
                    else
                    {
                        response = RespFactory.CreateAsciiResponse(bytesFromDevice);
                    }

                    return response;
                 })
                .Publish()
                .RefCount()
                .Merge(responseConn, _scheduler) //fetch "data out" observable too
                .Publish() //publish here so the data is only parsed once, otherwise every one that listens would start from beginning here
                .RefCount()
                .Publish()
                .RefCount();

            // One shared stream: device responses merged with the responses from the buffer's
            // second connection.
            return responseFromDevice;
        }

        /// <summary>
        /// left the low hanging fruit code, maybe later do something like ConcatMap observables? or use buffer
        /// </summary>
        /// <param name="observable"></param>
        /// <returns></returns>
        private static IObservable<byte[]> ConcatListOfBytesObs(IObservable<IList<byte[]>> observable)
        {
            // Joins one group of chunks in arrival order. For example, [01 02] and [03] give [01
            // 02 03].
            return observable
                .Select(m =>
            {
                var accumulator = Array.Empty<byte>();
                foreach (var array in m)
                {
                    accumulator = accumulator.Concat(array).ToArray();
                }

                return accumulator;
            }).Publish()
                    .RefCount();
        }

        private IObservable<IList<byte[]>> GapsBetweenBufferObs(IObservable<byte[]> observable, TimeSpan quietTime)
        {
            // Publish lets Buffer and Throttle share one subscription to the source. Each window
            // closes once the source has been quiet for quietTime. The one Throttle, subscribed for
            // the whole sequence, sees every chunk, including one landing as a window closes.
            return observable.Publish(ps =>
                ps.Buffer(ps.Throttle(quietTime, _scheduler)))
                .Where(r => r.Count > 0); //r.Count > 0 is workaround - operator buffer returns empty results sometimes
        }
    }
}
