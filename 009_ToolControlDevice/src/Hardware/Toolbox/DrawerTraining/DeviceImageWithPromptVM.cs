/*
 * Shows an image under a user instruction as a device overlay and reports the user's answer
 * through a callback: true after Finish, false after Cancel, each time after the base handler has
 * run. An optional sound request is published while the view model is being built.
 */
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using System;
using System.Windows.Media;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    public class DeviceImageWithPromptVM : AbstractStandardDeviceOverlayVM
    {
        #region Fields

        private readonly Action<bool> mCallback;

        #endregion // Fields
        #region Properties

        public ImageSource UserImage { get; }

        #endregion // Properties
        #region Constructors

        public DeviceImageWithPromptVM(ImageSource imageSource, string userInstructions, Action<bool> callback, IDisplayManagerInfo info, SoundInfo audioPrompt = null) :
            base(userInstructions, info)
        {
            mCallback = callback;
            UserImage = imageSource;

            // The sound is published from the constructor, so it is requested when this object is
            // created, not when the overlay is launched.
            if (audioPrompt != null)
            {
                info.EventManager.GetEvent<SoundRequestEvent>().Publish(audioPrompt);
            }
        }

        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Finish is always enabled because the prompt has no input to check.
        /// </summary>
        protected override bool FinishCommandCanExecute()
        {
            return true;
        }

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            mCallback?.Invoke(false);
        }

        protected override void FinishCommandExecute()
        {
            base.FinishCommandExecute();
            mCallback?.Invoke(true);
        }

        #endregion // Methods
    }
}
