/*
 * Wraps an action that signals its own end through a TaskCompletionSource. Execute sets a running
 * flag and raises CanExecuteChanged so bound controls re-query and disable. It then awaits the
 * source's task, and in finally clears the flag and raises the event again.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Roam.Utils
{
    /// <summary>
    /// A command that ignores further taps until the running action completes the
    /// TaskCompletionSource it was handed.
    /// </summary>
    public class DebouncedCommand : ICommand
    {
        private readonly Action<object, TaskCompletionSource<bool>> _execute;
        private readonly Func<bool> _canExecute;
        private bool _isRunning;

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// This form drops the command parameter and passes only the completion source on.
        /// </summary>
        public DebouncedCommand(Action<TaskCompletionSource<bool>> execute, Func<bool> canExecute = null)
            : this((parameter, tcs) => execute(tcs), canExecute)
        {
        }

        public DebouncedCommand(Action<object, TaskCompletionSource<bool>> execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // A null canExecute counts as true, so only the running flag can block.
            return !_isRunning && (_canExecute?.Invoke() ?? true);
        }

        public async void Execute(object parameter)
        {
            if (!CanExecute(parameter))
            {
                return;
            }

            _isRunning = true;
            ChangeCanExecute();
            try
            {
                var tcs = new TaskCompletionSource<bool>();
                // The action must call SetResult, SetException or SetCanceled on tcs, or the await
                // never ends and the command stays disabled. If the action throws synchronously,
                // finally still clears the flag.
                _execute(parameter, tcs);
                await tcs.Task;
            }
            finally
            {
                _isRunning = false;
                ChangeCanExecute();
            }
        }

        /// <summary>
        /// Public so owners can make bound controls re-query CanExecute when the state read by
        /// canExecute changes.
        /// </summary>
        public void ChangeCanExecute()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
