using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Tasks;
using System;
using System.Collections.Generic;

namespace customizerDriversLib.Entry.Commands
{
    /// <summary>
    /// Requirements of a device command.
    /// </summary>
    public interface ICmd
    {
        /// <summary>
        /// Indicates the mode in which the device should be for this command. See DfuTasks or HidTasks
        /// </summary>
        DeviceMode Mode { get; }

        /// <summary>
        /// Synchronize command result to response a device created. This will help in creating direct link between device and command
        /// </summary>
        int CmdId { get; }

        /// <summary>
        /// The command execution method for the device.
        /// </summary>
        /// <param name="deviceObs">Device from where the result is received.</param>
        /// <returns>collection of data buffer and real response observables to be returned back.</returns>
        IEnumerable<(byte[] cmdData, IObservable<IResponse> response)> Execute(IObservable<IResponse> deviceObs);

        /// <summary>
        /// Device returns the command result and context calls the command to store it.
        /// </summary>
        /// <param name="response">Command result</param>
        void SetResponse(IResponse response);

        /// <summary>
        /// Context calls device to get the command result.
        /// </summary>
        /// <returns>Command result</returns>
        IResponse GetResult();
    }
}
