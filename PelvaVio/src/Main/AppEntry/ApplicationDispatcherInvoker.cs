/*
 * Runs forwarded command-line handlers on the WPF UI thread by queuing them on the application
 * dispatcher at normal priority without waiting; when there is no current Application, it does
 * nothing.
 */
using System;
using System.Windows;
using System.Windows.Threading;

using WindowsRecipes.TaskbarSingleInstance;

namespace PelvaVio.Main.AppEntry
{
    public class ApplicationDispatcherInvoker : IArgumentsHandlerInvoker
    {
        public void Invoke(Action<string[]> handlerToInvoke, string[] args)
        {
            if (Application.Current == null)
            {
                return;
            }

            DispatcherOperationCallback func = (argsAsObj) => { handlerToInvoke((string[])argsAsObj); return null; };

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, func, args);
        }
    }
}
