using GuiShared;
using System;
using System.Windows.Input;
using System.Windows.Media;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Viewmodel for a user function with a caption, sub text, background and a single command.
    /// </summary>
    public class GenericUserCommandVM : IGenericUserFunction
    {
        #region Construction ...

        /// <summary>
        /// The command is always enabled. Failures in the callback go through the error handler,
        /// which defaults to HandlerType.DisplayOverlay_Background.
        /// </summary>
        public GenericUserCommandVM(
            string caption,
            string subText,
            Brush background,
            Action executeCallback,
            IDisplayManagerInfo info,
            ConditionLocations conditionLocation,
            HandlerType? handlerTypeOverride = HandlerType.DisplayOverlay_Background)
        {
            Caption = caption;
            SubText = subText;
            BackgroundBrush = background;

            // The AdvancedCommand re-entrancy guard prevents the callback from running twice at
            // the same time.
            SpecialCommand = new AdvancedCommand(info.ErrorHandlerFactory, conditionLocation, handlerTypeOverride){
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => executeCallback(),
            };


        }

        #endregion

        #region Properties...

        public string Caption { get; }

        public string SubText { get; }

        public ICommand SpecialCommand { get; }

        public Brush BackgroundBrush { get; }

        #endregion
    }
}
