namespace customizerDriversLib.Tasks
{
    using System;
    using customizerDriversLib.Protocol.Responses;

    /// <summary>
    /// A queued piece of work on one device that yields its response once started.
    /// </summary>
    public interface IDeviceTask
    {
        IObservable<IResponse> GetObservable();

        IObservable<IResponse> Start();
    }
}
