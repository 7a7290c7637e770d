/*
 * Turns connection updates pushed through ConnectionUpdate into a shared response stream and keeps
 * the latest merged metadata from them. Updates go into an unbounded channel, and a published
 * observable reads the channel in a loop and emits each message. That stream completes after a
 * Terminate connection response. A second stream folds each update's metadata provider into a
 * MetadataRepository and replays the latest result, which GetMetadata reads with a short wait.
 * Both streams are connected in the constructor, so reading starts at once.
 */
using customizerDriversLib.Entry.Metadata;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Connections;
using customizerDriversLib.Utility;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Channels;

namespace customizerDriversLib.Entry.Devices.Dfu
{
    public class DfuDevice
    {
        private readonly Channel<IResponse> _responseChannel;

        private readonly IConnectableObservable<IResponse> _respObs;

        private readonly IObservable<IMetadataProvider> _metadataObservable;

        public DfuDevice()
        {
            _responseChannel = Channel.CreateUnbounded<IResponse>();

            // Observable.Create runs this loop once per subscription; Publish below shares one
            // subscription, so the channel has a single reader.
            _respObs = Observable.Create<IResponse>(async subject =>
                {
                    while (true)
                    {
                        try
                        {
                            var message = await _responseChannel.Reader.ReadAsync();

                            // The Terminate message is emitted before completion, so subscribers
                            // still receive it.
                            if (message is IConnectionResp connectionResp && connectionResp.ConnectionStatus == ConnectionStatusType.Terminate)
                            {
                                subject.OnNext(message);
                                subject.OnCompleted();

                                break;
                            }
                            else
                            {
                                subject.OnNext(message);
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($">>>>>>>>>>>>>> Exception in DfuDevice IResponse observable: {ex}");
                            throw;
                        }
                    }
                }).Publish();

            // Scan starts from an empty repository and takes acc.Update's result for each update;
            // DistinctUntilChanged with reference equality drops an emission when Update returned
            // the same instance.
            _metadataObservable = _respObs
                .Where(r => r is IConnectionResp)
                .OfType<IConnectionResp>()
                .Select(r => r.MetadataProvider)
                .Scan(new MetadataRepository(), (acc, element) => acc.Update(element))
                .DistinctUntilChanged<MetadataRepository>(ReferenceEqualityComparer.Default)
                .Replay(1);

            _respObs.Connect();
            ((IConnectableObservable<IMetadataProvider>)_metadataObservable).Connect();
        }

        public IMetadataProvider GetMetadata()
        {
            var task = _metadataObservable.FirstAsync().ToTask();

            // Blocks the caller for up to 10 ms; if no metadata has been produced by then, an
            // empty MetadataRepository is returned instead.
            if (!task.Wait(10))
            {
                return new MetadataRepository();
            }

            return task.Result;
        }

        public void ConnectionUpdate(IConnectionResp resp)
        {
            if (resp == null)
            {
                throw new ArgumentNullException(nameof(resp));
            }

            // TryWrite on an unbounded channel succeeds unless the writer has been completed; its
            // result is ignored here.
            _responseChannel.Writer.TryWrite(resp);
        }
    }
}
