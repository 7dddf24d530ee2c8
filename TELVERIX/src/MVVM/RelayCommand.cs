using System;
using System.Windows.Input;

namespace TELVERIX.MVVM
{
    /// <summary>
    /// A command that always can run and runs its action, if any.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _action;

        public RelayCommand(Action action)
        {
            _action = action;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _action?.Invoke();
        }
    }
}
