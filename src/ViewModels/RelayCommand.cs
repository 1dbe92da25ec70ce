namespace MelvaRa.ViewModels
{
    using System;
    using System.Windows.Input;

    /// <summary>Command that runs an action</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        /// <summary>Initializes a new instance of the <see cref="RelayCommand"/> class.</summary>
        /// <param name="execute">Action</param>
        public RelayCommand(Action<object> execute)
        {
            _execute = execute;
        }

        /// <inheritdoc />
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter) => true;

        /// <inheritdoc />
        public void Execute(object parameter) => _execute(parameter);
    }
}
