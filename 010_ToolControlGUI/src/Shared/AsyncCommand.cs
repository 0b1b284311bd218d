using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Provides execution method handling and action wrapping for async operations.
    /// </summary>
    public class AsyncCommand : IAsyncCommand
    {
        #region Construction...

        /// <summary>
        /// A null canExecute means the command is always available, except while an execution is
        /// still running.
        /// </summary>
        public AsyncCommand(Func<object, Task> execute, Func<bool> canExecute, ConditionLocations location, IDisplayManagerInfo info)
        {
            _execute = execute;
            _canExecute = canExecute;
            _info = info;
            _location = location;
        }

        #endregion

        #region Methods...

        public bool CanExecute()
        {
            return !_isExecuting && (_canExecute?.Invoke() ?? true);
        }

        /// <summary>
        /// Calls that arrive while disabled are skipped silently, but the CanExecuteChanged event
        /// is still raised either way.
        /// </summary>
        public async Task ExecuteAsync(object parameter)
        {
            if (CanExecute())
            {
                try
                {
                    _isExecuting = true;
                    // The flag is set before awaiting and cleared in finally, so the command stays
                    // disabled for the whole asynchronous operation, even if it fails.
                    await _execute(parameter);
                }
                finally
                {
                    _isExecuting = false;
                }
            }

            RaiseCanExecuteChanged();
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Explicit implementations...

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute();
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// ICommand.Execute cannot be awaited. Exceptions are routed to FireAndForgetSafeAsync so
        /// they do not go unobserved.
        /// </summary>
        void ICommand.Execute(object parameter)
        {
            ExecuteAsync(parameter).FireAndForgetSafeAsync(_info, _location);
        }
        #endregion

        #region Private members...

        private bool _isExecuting;
        private readonly Func<object, Task> _execute;
        private readonly Func<bool> _canExecute;
        private readonly IDisplayManagerInfo _info;
        private readonly ConditionLocations _location;

        #endregion
    }

    #region TaskUtilities

    /// <summary>
    /// This class has utilities for safely running async code without a result
    /// </summary>
    public static class TaskUtilities
    {
        /// <summary>
        /// Fire and forget an asynchronous task and make sure that exceptions are handled and do not crash the program.
        /// </summary>
        /// <param name="task">The task to await in the background.</param>
        /// <param name="info">Display information to display an error overlay if there should be any unhandled exceptions.</param>
        public static async void FireAndForgetSafeAsync(this Task task, IDisplayManagerInfo info, ConditionLocations location)
        {
            // This must be async void so it can await without the caller awaiting it. Every
            // exception is caught here because an escaping one would crash the process.
            try
            {
                await task;
            }
            catch (ToolControlSystem.ToolControlException te)
            {
                Common.Log.Write(te);
                new MessageOverlayVM(DisplayStringForToolControlException(te), info).Launch();
            }
            catch (Exception ex)
            {
              var conditionInfo = new ToolControlSystem.ConditionInfo(ConditionCodes.UnexpectedException, location,  ex.Message);
                Common.Log.Write(Common.Log.Type.Warning, $"{conditionInfo.DevInfo()}: {ex}");
              new MessageOverlayVM(DisplayStringForConditionInfo(conditionInfo), info).Launch();
              
            }
        }

      public static string DisplayStringForToolControlException(ToolControlSystem.ToolControlException te)
      {
        return te.Message + " (Ver:9.18.1.0403)";
      }

      public static string DisplayStringForConditionInfo(ToolControlSystem.ConditionInfo info)
      {
        return info.DevInfo() + " (Ver:9.18.1.0403)";
      }
    }

    #endregion
}
