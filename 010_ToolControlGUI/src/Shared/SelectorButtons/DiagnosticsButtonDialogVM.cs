using System;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared.SelectorButtons
{
    /// <summary>
    /// Provides a diagnostics dialog box
    /// </summary>
    public class DiagnosticsButtonDialogVM : AbstractOverlayVM
    {
        #region Fields
        private readonly Action<bool?> mCallback;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructs the diagnostics/continue/cancel entry control
        /// </summary>
        /// <param name="info">display manager</param>
        /// <param name="error">optional error information</param>
        /// <param name="questionText">main title/question</param>
        /// <param name="diagnosticsText">text for the diagnostics button</param>
        /// <param name="continueText">text for the continue button</param>
        /// <param name="cancelText">text for the cancel</param>
        /// <param name="enableCancel">enable the cancel button (<c>true</c>) or disable it (<c>false</c>)</param>
        /// <param name="callback">callback to invoke on answer</param>
        public DiagnosticsButtonDialogVM(IDisplayManagerInfo info,
                                        ConditionInfo error,
                                        string questionText,
                                        string diagnosticsText,
                                        string continueText,
                                        string cancelText,
            bool enableCancel,
                                        Action<bool?> callback)
            : base(info, 0, null)
        {
            mCallback = callback;

            QuestionText = questionText;

            DiagnosticsLabel = diagnosticsText;

            ContinueLabel = continueText;

            CancelLabel = cancelText;

            CancelIsEnabled = enableCancel;

            // Null when no error is given.
            ErrorText = error?.DevInfo();

            TestInfo = info.IdAndTimeStamp();

            // The command parameter must be a bool: true means diagnostics, false means continue;
            // anything else throws on the cast.
            AnswerCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DiagnosticsDialog_AnswerCommand, HandlerType.DisplayOverlay_Background, false)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => Answered((bool) x)
            };

            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DiagnosticsDialog_CancelCommand)
            {
                CanExecuteDelegate = x => CancelIsEnabled,
                ExecuteDelegate = x => CancelExecute()
            };
        }
        #endregion

        public string QuestionText { get; }

        public string DiagnosticsLabel { get; }

        public string ContinueLabel { get; }

        public string CancelLabel { get; }

        public string TestInfo { get; }

        public string ErrorText { get; }

        public bool CancelIsEnabled { get; }

        #region Commands
        public ICommand AnswerCommand { get; }
        public ICommand CancelCommand { get; }
        #endregion

        #region Command Handlers
        private void Answered(bool answer)
        {
            //Log an entry in the log file about the answer
            Log.Write("User selected " + (answer ? "diagnostics" : "continue option"));

            // The overlay is finished before the callback runs, so the callback may open another
            // dialog.
            OnFinished();
            mCallback?.Invoke(answer);
        }

        /// <summary>
        /// Cancel reports null to the callback, distinct from both true and false.
        /// </summary>
        private void CancelExecute()
        {
            OnFinished();
            mCallback?.Invoke(null);
        }
        #endregion    
    }
}
