// Stand-in for WindowsRecipes.TaskbarSingleInstance, the single-instance library the program was
// built with (not on NuGet; it handed the arguments over by .NET Remoting, which .NET lacks).
// Here a named mutex picks the first instance and a named pipe carries a later instance's
// arguments to it: an int32 count, then each argument as BinaryWriter writes a string (UTF-8).
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WindowsRecipes.TaskbarSingleInstance
{
    /// <summary>
    /// Runs the arguments handler where the application wants it, e.g. on its UI thread.
    /// </summary>
    public interface IArgumentsHandlerInvoker
    {
        void Invoke(Action<string[]> handlerToInvoke, string[] args);
    }

    public sealed class SingleInstanceManagerSetup
    {
        public SingleInstanceManagerSetup(string applicationId)
        {
            ApplicationId = applicationId;
        }

        public string ApplicationId { get; private set; }

        /// <summary>
        /// Called in the first instance with each later instance's arguments.
        /// </summary>
        public Action<string[]> ArgumentsHandler { get; set; }

        /// <summary>
        /// When null, the handler is called on the listening thread.
        /// </summary>
        public IArgumentsHandlerInvoker ArgumentsHandlerInvoker { get; set; }
    }

    public sealed class SingleInstanceManager : IDisposable
    {
        private readonly SingleInstanceManagerSetup _Setup;
        private readonly string _Name;
        private readonly Mutex _Mutex;
        private readonly CancellationTokenSource _Stop = new CancellationTokenSource();
        private readonly Task _Listener;

        private SingleInstanceManager(SingleInstanceManagerSetup setup, string name, Mutex mutex)
        {
            _Setup = setup;
            _Name = name;
            _Mutex = mutex;
            _Listener = Task.Run(Listen);
        }

        /// <summary>
        /// Returns the manager in the first instance of this user and application id. A later
        /// instance sends its command line arguments (without the program path) to the first
        /// and gets null.
        /// </summary>
        public static SingleInstanceManager Initialize(SingleInstanceManagerSetup setup)
        {
            string name = Environment.UserName + "." + setup.ApplicationId;
            bool createdNew;
            Mutex mutex = new Mutex(true, name, out createdNew);

            if (createdNew)
            {
                return new SingleInstanceManager(setup, name, mutex);
            }

            mutex.Dispose();
            string[] commandLine = Environment.GetCommandLineArgs();
            string[] args = new string[commandLine.Length - 1];
            Array.Copy(commandLine, 1, args, 0, args.Length);
            Send(name, args);
            return null;
        }

        /// <summary>
        /// Stops listening and releases the mutex; call it on the thread that called Initialize.
        /// </summary>
        public void Dispose()
        {
            _Stop.Cancel();
            _Listener.Wait();
            _Mutex.ReleaseMutex();
            _Mutex.Dispose();
        }

        private static void Send(string name, string[] args)
        {
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", name, PipeDirection.Out, PipeOptions.CurrentUserOnly))
            {
                // The first instance may not be listening yet.
                pipe.Connect(5000);
                BinaryWriter writer = new BinaryWriter(pipe, Encoding.UTF8);
                writer.Write(args.Length);

                foreach (string arg in args)
                {
                    writer.Write(arg);
                }

                writer.Flush();
            }
        }

        private async Task Listen()
        {
            while (true)
            {
                string[] args;

                using (NamedPipeServerStream pipe = new NamedPipeServerStream(_Name, PipeDirection.In, 1,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly))
                {
                    try
                    {
                        await pipe.WaitForConnectionAsync(_Stop.Token);
                        args = Read(new BinaryReader(pipe, Encoding.UTF8));
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                    catch (IOException)
                    {
                        // A sender that broke off mid-message; wait for the next one.
                        continue;
                    }
                }

                if (_Setup.ArgumentsHandlerInvoker != null)
                {
                    _Setup.ArgumentsHandlerInvoker.Invoke(_Setup.ArgumentsHandler, args);
                }
                else
                {
                    _Setup.ArgumentsHandler(args);
                }
            }
        }

        private static string[] Read(BinaryReader reader)
        {
            string[] args = new string[reader.ReadInt32()];

            for (int i = 0; i < args.Length; i++)
            {
                args[i] = reader.ReadString();
            }

            return args;
        }
    }
}
