/*
 * Adapts an Action to ICommand. The ICommand members are implemented explicitly, so code that
 * holds the class uses the CanExecute property instead. Execute ignores its parameter and skips
 * the action while the command is disabled, and setting the property to its current value raises
 * nothing.
 */
using System;
using System.Windows.Input;

namespace ZenteVel.GUI
{
    /// <summary>
    /// View-model command that runs an action. CanExecute enables or disables it and raises
    /// CanExecuteChanged when it changes.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action _Execute;
        private bool _CanExecute;

        public Command(Action Execute)
            : this(Execute, true)
        {
        }

        public Command(Action Execute, bool CanExecute)
        {
            _Execute = Execute;
            _CanExecute = CanExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute
        {
            get { return _CanExecute; }
            set
            {
                if (_CanExecute != value)
                {
                    _CanExecute = value;
                    // The event is raised after the field is set, so handlers that read CanExecute
                    // see the new value.
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        bool ICommand.CanExecute(object Parameter)
        {
            return _CanExecute;
        }

        void ICommand.Execute(object Parameter)
        {
            if (_CanExecute)
            {
                // A null action makes Execute do nothing.
                _Execute?.Invoke();
            }
        }
    }
}
