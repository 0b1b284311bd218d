/*
 * Collects a line of text in a bottom control overlay and reports it through a callback.
 * Constructing it launches the overlay with itself as content, so no separate call is needed to
 * show it. Return press passes the command parameter, Finish passes EnteredText, and Cancel passes
 * null; each then raises Finished.
 */
using GuiShared;
using System;
using System.Windows.Input;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    public class TextGetterVM : IBottomControlOverlayContent
    {
        #region Construction ...

        public TextGetterVM(IDisplayManagerInfo info, Action<string> callback, string title, string label = null, string initialValue = null, int maxTextLength = 10)
        {
            mCallback = callback;

            Title = title;
            Label = label;
            // A null initial value becomes empty, so Finish with no typing sends an empty string
            // while only Cancel sends null.
            EnteredText = initialValue ?? string.Empty;
            MaxTextLength = maxTextLength;

            // The command parameter must be a string or null, since the execute delegate casts it;
            // that text, not EnteredText, reaches the callback.
            ReturnPressCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.TextGetterVmReturnPress)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => { ReturnPressCommandExecute((string)x); },
            };

            FinishCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.TextGetterVmFinish)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => { FinishCommandExecute(); },
            };

            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.TextGetterVmCancel)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => { CancelCommandExecute(); },
            };

            // Runs last, after all three commands exist, so the overlay receives a fully built
            // content object.
            new BottomControlOverlayVM(info, this).Launch();
        }

        #endregion

        #region Event Implementations...

        public event EventHandler Finished;

        #endregion

        #region Properties...

        public string Label { get; }

        public string EnteredText
        {
            get;set;
        }

        public int MaxTextLength { get; }

        public ICommand ReturnPressCommand { get; }

        private void ReturnPressCommandExecute(string theText)
        {
            // The callback runs before Finished is raised, and Finished carries null event args.
            mCallback?.Invoke(theText);
            Finished?.Invoke(this, null);
        }
        
        public string Title { get; }

        public ICommand FinishCommand { get; }

        private void FinishCommandExecute()
        {
            mCallback?.Invoke(EnteredText);
            Finished?.Invoke(this, null);
        }

        public ICommand CancelCommand { get; }

        private void CancelCommandExecute()
        {
            mCallback?.Invoke(null);
            Finished?.Invoke(this, null);
        }

        #endregion

        #region Private Fields...

        private readonly Action<string> mCallback;

        #endregion

    }
}
