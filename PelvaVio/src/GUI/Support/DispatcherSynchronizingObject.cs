/*
 * BeginInvoke queues the call on the dispatcher and wraps the returned DispatcherOperation in a
 * Result. EndInvoke unwraps it and blocks until it ends. Result answers IAsyncResult queries
 * through the operation's Task.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;

namespace PelvaVio.GUI.Support
{
    /// <summary>
    /// Runs calls on a WPF dispatcher's thread, e.g. a System.Timers.Timer's Elapsed handler.
    /// </summary>
    public class DispatcherSynchronizingObject : ISynchronizeInvoke
    {
        private readonly Dispatcher _Dispatcher;

        public DispatcherSynchronizingObject(Dispatcher Dispatcher)
        {
            _Dispatcher = Dispatcher;
        }

        public bool InvokeRequired
        {
            // False only on the dispatcher's own thread.
            get { return !_Dispatcher.CheckAccess(); }
        }

        public IAsyncResult BeginInvoke(Delegate Method, object[] Args)
        {
            return new Result(_Dispatcher.BeginInvoke(Method, Args));
        }

        public object EndInvoke(IAsyncResult AsyncResult)
        {
            // Only a Result made by this object's BeginInvoke can be passed; any other
            // IAsyncResult fails the cast.
            DispatcherOperation operation = ((Result)AsyncResult).Operation;
            // Blocks until the operation has finished or been aborted, then returns the delegate's
            // return value.
            operation.Wait();
            return operation.Result;
        }

        public object Invoke(Delegate Method, object[] Args)
        {
            return _Dispatcher.Invoke(Method, Args);
        }

        /// <summary>
        /// A dispatcher operation seen as an IAsyncResult, through its task.
        /// </summary>
        private class Result : IAsyncResult
        {
            public Result(DispatcherOperation Operation)
            {
                this.Operation = Operation;
            }

            public DispatcherOperation Operation { get; }

            private IAsyncResult Task
            {
                get { return Operation.Task; }
            }

            public object AsyncState
            {
                get { return Task.AsyncState; }
            }

            public WaitHandle AsyncWaitHandle
            {
                get { return Task.AsyncWaitHandle; }
            }

            public bool CompletedSynchronously
            {
                // BeginInvoke always queues the call, so it never completes during the BeginInvoke
                // call itself.
                get { return false; }
            }

            public bool IsCompleted
            {
                get { return Task.IsCompleted; }
            }
        }
    }
}
