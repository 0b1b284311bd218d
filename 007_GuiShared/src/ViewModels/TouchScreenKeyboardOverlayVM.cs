using System;
using System.Windows.Input;
using GuiShared.Device.Hardware.EmbeddedDisplay;
using ToolControlSystem.Enums;

namespace GuiShared.ViewModels
{
    /// <summary>
    /// On-screen keyboard overlay. The callback receives the accepted text, or null when the entry
    /// is cancelled or times out.
    /// </summary>
    public class TouchScreenKeyboardOverlayVM : AbstractOverlayBaseVM<IDisplayManagerBase>
    {
        private Action<string> mCallback;
        private readonly Func<string, bool> mValidator;
        private readonly Func<string, bool> mByCharValidator;
        private EmbeddedDisplayControllerTextEntry mEmbeddedController;
        private string mText;
        private bool mTextIsHidden;
        private bool mIsShifted;

        public TouchScreenKeyboardOverlayVM(IDisplayManagerBase info, TouchScreenKeyboardKeySets keySet, string userPrompt, string startingText,
            Action<string> callback, int maxLength = 256, Func<string, bool> validator = null, Func<string, bool> byCharValidator = null,
            int inactivityTimeoutSeconds = 0)
            : base(info, inactivityTimeoutSeconds)
        {
            KeySet = keySet;
            UserPrompt = userPrompt;
            MaxLength = maxLength;
            mCallback = callback;
            mValidator = validator;
            mByCharValidator = byCharValidator;
            mText = startingText ?? string.Empty;

            AcceptCommand = info.CommandFactory.Create<TouchScreenKeyboardOverlayVM, string>(x => AcceptCommandExecute(x), this, x => x.Text,
                t => mValidator == null || mValidator(t), ConditionLocations.TouchScreenKeyboardOverlayVM_AcceptCommand);
            CancelCommand = info.CommandFactory.Create(x => Finish(null), ConditionLocations.TouchScreenKeyboardOverlayVM_CancelCommand);
            ShiftCommand = info.CommandFactory.Create(x => IsShifted = !IsShifted, ConditionLocations.TouchScreenKeyboardOverlayVM_ShiftCommand);
            ToggleShowHideTextCommand = info.CommandFactory.Create(x => TextIsHidden = !TextIsHidden, ConditionLocations.TouchScreenKeyboardOverlayVM_ToggleShowHideTextCommand);
        }

        /// <summary>
        /// With textIsHidden set the entered characters are masked, as for a password.
        /// </summary>
        public TouchScreenKeyboardOverlayVM(IDisplayManagerBase info, TouchScreenKeyboardKeySets keySet, string userPrompt, string startingText,
            Action<string> callback, bool textIsHidden, int maxLength = 256, int inactivityTimeoutSeconds = 0)
            : this(info, keySet, userPrompt, startingText, callback, maxLength, null, null, inactivityTimeoutSeconds)
        {
            mTextIsHidden = textIsHidden;
        }

        public TouchScreenKeyboardKeySets KeySet { get; }
        public string UserPrompt { get; }
        public int MaxLength { get; }

        public ICommand AcceptCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand ShiftCommand { get; }
        public ICommand ToggleShowHideTextCommand { get; }

        /// <summary>
        /// A change longer than MaxLength, or refused by the per-character validator, is ignored.
        /// </summary>
        public string Text
        {
            get => mText;
            set
            {
                var newText = value ?? string.Empty;
                if (newText.Length > MaxLength || (mByCharValidator != null && newText.Length > 0 && !mByCharValidator(newText)))
                {
                    OnPropertyChanged(nameof(Text));
                    return;
                }

                mText = newText;
                OnPropertyChanged(nameof(Text));
                mEmbeddedController?.UpdateDisplayedText(TextIsHidden ? new string('*', mText.Length) : mText);
                Info.CommandFactory.RefreshCommandCanExecute();
            }
        }

        public bool TextIsHidden
        {
            get => mTextIsHidden;
            set
            {
                mTextIsHidden = value;
                OnPropertyChanged(nameof(TextIsHidden));
            }
        }

        public bool IsShifted
        {
            get => mIsShifted;
            set
            {
                mIsShifted = value;
                OnPropertyChanged(nameof(IsShifted));
            }
        }

        public override void Activate()
        {
            if (Info.EmbeddedDisplay != null && mEmbeddedController == null)
            {
                mEmbeddedController = new EmbeddedDisplayControllerTextEntry(Info, CancelCommand, AcceptCommand, UserPrompt, TextIsHidden ? new string('*', mText.Length) : mText);
            }

            base.Activate();
        }

        protected virtual void AcceptCommandExecute(object parameter)
        {
            Finish(Text);
        }

        /// <summary>
        /// Closes the keyboard, then reports the result once.
        /// </summary>
        protected void Finish(string result)
        {
            FinishType = result == null ? OverlayFinishTypes.UserCancel : OverlayFinishTypes.Accept;
            OnFinished();

            var callback = mCallback;
            mCallback = null;
            callback?.Invoke(result);
        }

        protected override void OnInactivityTimerExpired()
        {
            FinishType = OverlayFinishTypes.OverlayInactivityTimeout;
            Finish(null);
        }

        protected override void OnFinished()
        {
            if (mEmbeddedController != null)
            {
                mEmbeddedController.Dispose();
                mEmbeddedController = null;
            }

            base.OnFinished();
        }
    }
}
