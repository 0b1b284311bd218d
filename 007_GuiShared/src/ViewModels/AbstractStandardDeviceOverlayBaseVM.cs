/*
 * Supplies the standard commands that a device overlay exposes: advance, cancel, diagnostics,
 * finish, help, keyboard, QR and settings. It also holds the instruction text, an optional header
 * and optional speech. The constructor builds each command through a virtual Create method with
 * its own condition location and enabled flag, and binds it to a virtual Execute method.
 * Subclasses override Execute to add behaviour and Create to change how a command is made. Cancel
 * and timeout end through OnFinished after setting a finish type, while Finish ends with whatever
 * type is already set. The non-generic class fixes the header type to object and the manager to
 * IDisplayManagerBase.
 */
using System;
using System.Windows.Input;
using Common;
using Common.Timers;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace GuiShared.ViewModels
{
    /// <summary>
    /// The standard overlay over any display manager, without header content.
    /// </summary>
    public abstract class AbstractStandardDeviceOverlayBaseVM : AbstractStandardDeviceOverlayBaseVM<object, IDisplayManagerBase>, IStandardDeviceOverlay<object>
    {
        protected AbstractStandardDeviceOverlayBaseVM(string userInstructions,
            IDisplayManagerBase info,
            HelpMenuKey helpMenuKey = HelpMenuKey.Undefined,
            bool supportsQr = false,
            int inactivityTimeoutSecs = 0,
            bool speakUserInstructions = false,
            bool enableCancelCommand = true,
            bool enableAdvanceCommand = false,
            bool enableDiagnosticsCommand = false,
            bool enableFinishCommand = false,
            bool enableSettingsCommand = false,
            Action<OverlayFinishTypes> onFinishedCallback = null) : base(userInstructions, info, helpMenuKey, supportsQr, inactivityTimeoutSecs, speakUserInstructions,
                enableCancelCommand, enableAdvanceCommand, enableDiagnosticsCommand, enableFinishCommand, enableSettingsCommand, onFinishedCallback)
        {
        }
    }

    public abstract class AbstractStandardDeviceOverlayBaseVM<T_HEADERCONTENT, TMgr> : AbstractOverlayBaseVM<TMgr> where T_HEADERCONTENT : class where TMgr : IDisplayManagerBase
    {
        private string mUserInstructions;

        private readonly bool mSpeakUserInstructions;

        protected readonly HelpMenuKey mHelpMenuKey;

        protected readonly bool mSettingsCommandBaseEnabled;
        public virtual string UserInstructions
        {
            get => mUserInstructions;
            protected set
            {
                // Raises a change notification on every set, even when the value is the same, so
                // bound views always refresh.
                mUserInstructions = value;

                OnPropertyChanged(nameof(UserInstructions));
            }
        }

        protected AbstractStandardDeviceOverlayBaseVM(string userInstructions,
            TMgr info,
            HelpMenuKey helpMenuKey = HelpMenuKey.Undefined,
            bool supportsQr = false,
            int inactivityTimeoutSecs = 0,
            bool speakUserInstructions = false,
            bool enableCancelCommand = true,
            bool enableAdvanceCommand = false,
            bool enableDiagnosticsCommand = false,
            bool enableFinishCommand = false,
            bool enableSettingsCommand = false,
            Action<OverlayFinishTypes> onFinishedCallback = null) : base(info, inactivityTimeoutSecs, onFinishedCallback)
        {
            UserInstructions = userInstructions;
            mSpeakUserInstructions = speakUserInstructions;

            mHelpMenuKey = helpMenuKey;

            // The Create methods are virtual and are called from this constructor, so an override
            // runs before the subclass constructor body and cannot rely on fields that body sets.
            // The second argument is the write-to-file flag passed on to the command factory. It
            // is true for advance, diagnostics, keyboard and settings, and false for the rest.
            AdvanceCommand = AdvanceCommandCreate(ConditionLocations.OverlayAdvance, true, AdvanceCommandExecute, enableAdvanceCommand);
            CancelCommand = CancelCommandCreate(ConditionLocations.OverlayCancel, false, CancelCommandExecute, enableCancelCommand);
            DiagnosticsCommand = DiagnosticsCommandCreate(ConditionLocations.OverlayDiagnostics, true, DiagnosticsCommandExecute, enableDiagnosticsCommand);
            FinishCommand = FinishCommandCreate(ConditionLocations.OverlayFinish, false, FinishCommandExecute, enableFinishCommand);
            // Help is enabled only when a help key was given. With HelpMenuKey.Undefined the
            // button stays disabled.
            HelpCommand = HelpCommandCreate(ConditionLocations.OverlayHelp, false, HelpCommandExecute, mHelpMenuKey != HelpMenuKey.Undefined);
            // Keyboard is created with its enabled flag false, whatever the constructor arguments
            // are.
            KeyboardCommand = KeyboardCommandCreate(ConditionLocations.OverlayKeyboard, true, KeyboardCommandExecute, false);
            // QR needs both the caller's request and a manager that can display QR codes. If
            // either is false the command is disabled.
            QrCommand = QrCommandCreate(ConditionLocations.OverlayQr, false, QrCommandExecute, supportsQr && info.CanDisplayQrCodes);
            // Stored so that subclasses can read the flag the settings command was built with.
            mSettingsCommandBaseEnabled = enableSettingsCommand;
            SettingsCommand = SettingsCommandCreate(ConditionLocations.OverlaySettings, true, SettingsCommandExecute, mSettingsCommandBaseEnabled);
        }

        public override void Activate()
        {
            // The instructions are spoken, with a beep, before the base starts the inactivity
            // timer.
            if (mSpeakUserInstructions)
            {
                Info.EventManager.GetEvent<Events.SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Beep, UserInstructions, SoundInfo.PlayOptions.Once));
            }

            base.Activate();
        }

        /// <summary>
        /// Null by default, meaning the overlay has no header content.
        /// </summary>
        public virtual T_HEADERCONTENT HeaderContent => null;

        /// <summary>
        /// On timeout this goes through CancelCommandExecute so subclass cancel handling runs.
        /// Setting OverlayInactivityTimeout first keeps that value, because the setter ignores the later UserCancel.
        /// </summary>
        protected override void OnInactivityTimerExpired()
        {
            Log.Write("Inactivity timeout (" + GetType().Name + ")");
            FinishType = OverlayFinishTypes.OverlayInactivityTimeout;
            CancelCommandExecute();
        }

        public ICommand AdvanceCommand { get; }

        /// <summary>
        /// Each Create wraps its Execute delegate in a factory command run on the display-overlay
        /// background handler. Overriding one lets a subclass change the location, handler or
        /// enabled state of that single command.
        /// </summary>
        protected virtual ICommand AdvanceCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute) =>
            Info.CommandFactory.Create(
                x =>
                {
                    defaultExecute();
                }, defaultLocation, HandlerType.DisplayOverlay_Background, defaultWriteToFile, defaultCanExecute);

        /// <summary>
        /// Empty by default. AbstractMenuVM, for one, maps advance to finish.
        /// </summary>
        protected virtual void AdvanceCommandExecute() { }

        public ICommand CancelCommand { get; }

        protected virtual ICommand CancelCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute) =>
            Info.CommandFactory.Create(
                x =>
                {
                    defaultExecute();
                }, defaultLocation, HandlerType.DisplayOverlay_Background, defaultWriteToFile, defaultCanExecute);

        /// <summary>
        /// UserCancel does not replace a result that is already Accept or OverlayInactivityTimeout.
        /// </summary>
        protected virtual void CancelCommandExecute()
        {
            Log.Write("User input " + GetType().Name);
            FinishType = OverlayFinishTypes.UserCancel;
            // Any cancel-time cleanup a subclass needs goes in an override before this base call,
            // because OnFinished disposes the timer and delivers the result.
            OnFinished();
        }

        public ICommand DiagnosticsCommand { get; }

        protected virtual ICommand DiagnosticsCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute) =>
            Info.CommandFactory.Create(
                x =>
                {
                    defaultExecute();
                }, defaultLocation, HandlerType.DisplayOverlay_Background, defaultWriteToFile, defaultCanExecute);

        protected virtual void DiagnosticsCommandExecute() { }

        public ICommand FinishCommand { get; }

        protected virtual ICommand FinishCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute) =>
            Info.CommandFactory.Create(
                x =>
                {
                    defaultExecute();
                }, defaultLocation, HandlerType.DisplayOverlay_Background, defaultWriteToFile, defaultCanExecute);

        protected virtual void FinishCommandExecute()
        {
            Log.Write("User input " + GetType().Name);
            // FinishType is left as it is, so the callback gets whatever result was set earlier.
            // That can be an Accept stored by a subclass, or the field's default value if nothing
            // was set.
            OnFinished();
        }

        public ICommand HelpCommand { get; }

        protected virtual ICommand HelpCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute) =>
            Info.CommandFactory.Create(
                x =>
                {
                    defaultExecute();
                }, defaultLocation, HandlerType.DisplayOverlay_Background, defaultWriteToFile, defaultCanExecute);

        protected virtual void HelpCommandExecute()
        {
            Log.Write("User input " + GetType().Name);
            // Help opens a separate overlay keyed by mHelpMenuKey. This overlay stays open and
            // nothing here pauses its inactivity timer.
            new HelpOverlayVM(Info, mHelpMenuKey).Launch();

        }

        public ICommand KeyboardCommand { get; }

        protected virtual ICommand KeyboardCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute) =>
            Info.CommandFactory.Create(
                x =>
                {
                    defaultExecute();
                }, defaultLocation, HandlerType.DisplayOverlay_Background, defaultWriteToFile, defaultCanExecute);

        protected virtual void KeyboardCommandExecute() { }

        public ICommand QrCommand { get; }

        protected virtual void QrCommandExecute()
        {
            Log.Write("User input " + GetType().Name);
            // The QR payload is the manager's id-and-timestamp line, a newline, then GetQrString.
            // With the default empty string it is only that first line plus the newline.
            Info.EventManager.GetEvent<Events.QROverlayRequestEvent>().Publish((GUIStrings.QrScreenInstructions, Info.IdAndTimeStamp() + "\n" + GetQrString()));
        }

        protected virtual ICommand QrCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute) =>
            Info.CommandFactory.Create(
                x =>
                {
                    defaultExecute();
                }, defaultLocation, HandlerType.DisplayOverlay_Background, defaultWriteToFile, defaultCanExecute);

        /// <summary>
        /// Override this to put overlay-specific data into the QR code.
        /// </summary>
        protected virtual string GetQrString() => string.Empty;

        public ICommand SettingsCommand { get; }

        protected virtual ICommand SettingsCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute) =>
            Info.CommandFactory.Create(
                x =>
                {
                    defaultExecute();
                }, defaultLocation, HandlerType.DisplayOverlay_Background, defaultWriteToFile, defaultCanExecute);

        /// <summary>
        /// Empty by default, like advance, diagnostics and keyboard. Enabling one of these commands
        /// without overriding its Execute gives a button that does nothing.
        /// </summary>
        protected virtual void SettingsCommandExecute() { }
    }
}
