/*
 * Wraps a SimpleCommand so that each run is logged as user input, executed through the error
 * handler factory for the command's location, and blocked from starting again while a run is still
 * active. Execute sets mExecuteActive, CanExecute reads it, and the delegate handed to the error
 * handler clears it once base.Execute returns or throws.
 */
using GuiShared;
using ToolControlSystem.Enums;
using ToolControlOperations;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Provides execution method handling and action wrapping
    /// </summary>
    public class AdvancedCommand : SimpleCommand
    {
        #region Construction...

        public AdvancedCommand(IErrorHandlerFactory errorHandlerFactory, ConditionLocations location, HandlerType?handlerTypeOverride = HandlerType.DisplayOverlay_Background, bool writeToLog = true)
        {
            mErrorHandlerFactory = errorHandlerFactory;
            mLocation = location;
            mHandlerTypeOverride = handlerTypeOverride;
            mWriteToLog = writeToLog;
        }

        #endregion

        #region Overrides...

        public override void Execute()
        {
            Execute(null);
        }


        public override void Execute(object parameter)
        {
            // A second Execute while the first is still running returns here without logging or
            // running anything.
            if (mExecuteActive)
                return;

            mExecuteActive = true;

            if (mWriteToLog)
                Common.Log.Write($"User Input: {mLocation}");           

            mErrorHandlerFactory.Invoke(() =>
            {
                try
                {
                    base.Execute(parameter);  
                }
                finally
                {
                    // Cleared in finally so a throwing delegate still leaves the command usable;
                    // the refresh call comes after, so any re-evaluation it triggers sees the
                    // command as idle.
                    mExecuteActive = false;
                    ThreadHelper.RefreshCommandCanExecute();
                }
            }, mLocation, mHandlerTypeOverride);
        }

        public override bool CanExecute(object parameter)
        {
            return !mExecuteActive && base.CanExecute(parameter);
        }
        #endregion

        #region Private Fields...

        private readonly IErrorHandlerFactory mErrorHandlerFactory;
        private readonly ConditionLocations mLocation;
        private readonly HandlerType? mHandlerTypeOverride;
        private readonly bool mWriteToLog;
        private bool mExecuteActive;

        #endregion
    }
}
