using System;
using System.Threading;
using System.Threading.Tasks;
using customizerDriversLib.Dfu;
using ZenteVel.GeneralUtilities;
using ZenteVel.Logging;
using ZenteVel.Tasks;
using RapidCoreDriverLib.Device.Dfu;

namespace ZenteVel.DFU
{
	/// <summary>
	/// One firmware update step. Progress is cached in _Progress because readers must not query the
	/// hardware.
	/// </summary>
	public class Dfu : Tasks.TaskBase, ITaskProgress
	{
        private readonly bool _HasProgress = true;

		private readonly ImageHandler _ImageHandler;
		private readonly IDfuProgrammerFactory _DfuFactory;

		private TaskStatusAndControl _ProgramStatus = null;
		private int _Progress = 0;
		private IDfuProgramTask _DfuProgrammer;


		public Dfu(ImageHandler ImageHandler, IDfuProgrammerFactory DfuFactory)
		{
			_ImageHandler = ImageHandler;
			_DfuFactory = DfuFactory;
		}

		internal Task<bool> Program()
		{
			Log.Logger.LogEvent(Logging.LogEventType.Information, 0, "Dfu>Program: Enter method.");

			var tcs = new TaskCompletionSource<bool>(); //To be returned later.

			//First verify the presence of the necessary parameters.
			if (!_ImageHandler.IsValid)
			{
                Log.Logger.LogEvent(Logging.LogEventType.Error, 0, "Dfu>Program: Image handler is invalid.");
                tcs.SetResult(false);
                return tcs.Task;
            }

			// The image set verification has nothing to do with the bootloader verification.
			DfuImageSet images = _ImageHandler.GetDfuImageSet();
			// This verifies that the app image must be present.
			if (!images.IsValid)
			{
                Log.Logger.LogEvent(Logging.LogEventType.Error, 0, "Dfu>Program: Invalid Dfu image set.");
                tcs.SetResult(false);
                return tcs.Task;
            }
			// Cancellation is checked only here. After LoadFirmware, this method does not consult
			// the token.
			if (_Cancel.IsCancellationRequested) // Allow cancel before actually starting DFU
			{
                Log.Logger.LogEvent(Logging.LogEventType.Error, 0, "Dfu>Program: User Cancelled.");
                _Error = KnownError.UserCancelled;
                tcs.TrySetCanceled();
                return tcs.Task;
            }

			// Create a task status and control to track and manipulate the progress of the DFU task.
			_ProgramStatus = new TaskStatusAndControl(ProgramProgress, UiContext.CurrentContext);

			_DfuProgrammer = _DfuFactory.LoadFirmware(images, _ProgramStatus);

            Log.Logger.LogEvent(Logging.LogEventType.Information, 0, "Dfu>Program: Start Programming.");
            // We have to Schedule it to run on the UI thread.
            // But the program task progress has to be on the context.
            _DfuProgrammer.Start().ContinueWith((Task<EFirmwareDownloadStatus> prevTask) =>
            {
                Log.Logger.LogEvent(Logging.LogEventType.Information, 0, "Dfu>Program: Programming finished.");

                // WriteError is the default, so a faulted programming task ends as
                // KnownError.WriteFailed.
                var r = EFirmwareDownloadStatus.WriteError;

                try { r = prevTask.Result; }
                catch (AggregateException e)
                {
                    Log.Logger.LogEvent(Logging.LogEventType.Error, 0, "Dfu>Program. Error occured in Program task. Exception: {0}", e.InnerException);
                }

                Log.Logger.LogEvent(Logging.LogEventType.Information, 0, "Dfu>Program. Result is {0}.", r);

				// Any status other than NoError counts as failure for the returned task.
				if (r == EFirmwareDownloadStatus.NoError)
				{
					tcs.SetResult(true);
				}
				else
				{
					tcs.SetResult(false);
				}

				// NoError and any status not listed here leave _Error unchanged.
				switch (r)
				{
					case EFirmwareDownloadStatus.CommunicationError:
						_Error = KnownError.CommunicationFailed;
						break;
					case EFirmwareDownloadStatus.VerificationError:
						_Error = KnownError.VerificationFailed;
						break;
					case EFirmwareDownloadStatus.WriteError:
						_Error = KnownError.WriteFailed;
                        break;
                    case EFirmwareDownloadStatus.TimeoutError:
                        _Error = KnownError.TimeoutFailed;
                        break;
                    case EFirmwareDownloadStatus.DeviceNotFound:
                        _Error = KnownError.DeviceNotFound;
                        break;
				}

				// Clearing this makes any progress update that arrives late a no-op.
				_ProgramStatus = null;

                Log.Logger.LogEvent(Logging.LogEventType.Information, 0, "Dfu>Program: Exit method.");

            }, UiContext.CurrentSch); //Do this on the UI.

			return tcs.Task;
		}

		/// <summary>
		/// This routine runs whenever _programStatus receives an update.
		/// So this may run on any thread.
		/// It retrieves the latest status in the TCS, calculates percentages, which are used in the Xaml.
		/// </summary>
		private void ProgramProgress()
		{
			if (_ProgramStatus != null)
			{
                _Progress = _ProgramStatus.Progress;

                OnUpdate(TaskUpdateType.ProgressUpdate);
            }

            /* else the programming has stopped.*/
		}

		private void Begin()
		{
			//Schedule the program.
            Log.Logger.LogEvent(Logging.LogEventType.Information, 0, "Dfu>Begin: Enter method.");

			// Program() only requires the UiContext as a synchronization context.
			Program().ContinueWith((Task<bool> prevTask) =>
			{
                Log.Logger.LogEvent(Logging.LogEventType.Information, 0, "Dfu>Begin: Firmware Update Finished.");

                //Notify the Task Group that we finished.
                if (prevTask.IsCanceled)
                {
                    Log.Logger.LogEvent(Logging.LogEventType.Information, 0, "Dfu>Begin: cancelled.");
                    _Result = TaskResult.Error;
                }
                else if (prevTask.Result == false)
                {
                    Log.Logger.LogEvent(Logging.LogEventType.Error, 0, "Dfu>Begin: Program not successful.");
                    _Result = TaskResult.Error;
                }
                else
                {
                    Log.Logger.LogEvent(Logging.LogEventType.Information, 0, "Dfu>Begin: Program successful.");
                    _Result = TaskResult.Finished;
                }

                Log.Logger.LogEvent(Logging.LogEventType.Information, 0, "Dfu>Begin: Notify TaskGroup. Exit.");
                // The Finished notification is posted to the UI context, which makes it run after
                // this continuation returns.
                UiContext.CurrentContext.Post((object o) =>  //Make sure to notify on the UI thread.
                    OnUpdate(Tasks.TaskUpdateType.Finished), null);
            }, UiContext.CurrentSch);
        }

		public override void Start(Tasks.ITask Source, CancellationToken Token)
		{
			// The token must be stored before Begin, because Program reads _Cancel.
			_Cancel = Token;

			_Result = TaskResult.InProgress; //It eventually goes to Finished. In is a flag for running and halted.

            Begin();
        }

		public bool HasProgress()
		{
			return _HasProgress;
		}

		/// <summary>
		/// Hello. I'm returning the progress of the outside class here.
		/// I should not be reading that hardware, so I return the cached vesion of it.
		/// </summary>
		public int GetProgress()
		{
			// This relies on the progress being updated when it changes.
			// It returns the updated progress and displays it on the Xaml
			return _Progress;
		}
	}
}
