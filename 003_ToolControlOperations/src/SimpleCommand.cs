using System;
using System.Windows.Input;

namespace ToolControlOperations
{
    /// <summary>
    /// Represents a simple command that an end user can invoke 
    /// </summary>
    public class SimpleCommand : ICommand
    {
        #region ICommand Members

        /// <summary>
        /// When CanExecuteDelegate is unset, the command is always executable.
        /// </summary>
        public Predicate<object> CanExecuteDelegate { get; set; }
        public Action<object> ExecuteDelegate { get; set; }

        public virtual bool CanExecute(object parameter)
        {
            if (CanExecuteDelegate != null)
                return CanExecuteDelegate(parameter);

            return true; // if there is no can execute default to true
        }

        /// <summary>
        /// CanExecute is re-queried whenever WPF's CommandManager raises RequerySuggested.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Same as Execute(null).
        /// </summary>
        public virtual void Execute()
        {
            ExecuteDelegate?.Invoke(null);
        }

        public virtual void Execute(object parameter)
        {
            ExecuteDelegate?.Invoke(parameter);
        }

        #endregion
    }
}
