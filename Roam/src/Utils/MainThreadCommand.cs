using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Roam.Utils
{
    /// <summary>
    /// Runs its action on the main thread, whichever thread executes the command.
    /// </summary>
    public class MainThreadCommand : ICommand
    {
        private readonly Action _execute;

        public event EventHandler CanExecuteChanged;

        public MainThreadCommand(Action execute)
        {
            _execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            Device.BeginInvokeOnMainThread(_execute);
        }
    }
}
