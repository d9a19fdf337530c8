/*
 * An ICommand that can always execute and passes the command parameter to the Action given at
 * construction.
 */
using System;
using System.Windows.Input;

namespace ZenviTo.Comm
{
    /// <summary>
    /// 執行 Action 的 ICommand
    /// </summary>
    public class UCommand : ICommand
    {
        private readonly Action<object> _execute;

        public UCommand(Action<object> execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// Hooked to CommandManager.RequerySuggested, so WPF requery events still reach
        /// subscribers.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // A null action throws here, not in the constructor.
            _execute(parameter);
        }
    }
}
