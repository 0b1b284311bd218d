/*
 * View model for the volume overlay. It reads the system master volume once when constructed and
 * writes the master volume immediately on every slider change. Its command publishes a test sound
 * request through the event manager. The starting level is kept so that a change can be logged on
 * cancel, and an optional callback runs after the overlay finishes.
 */
using System;
using System.Windows.Input;
using ToolControlSystem.Enums;
using Common.EventAggregator.Events;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;

namespace ToolControlDevice.OverlayControls
{
    public class VolumeAdjustVM : AbstractStandardDeviceOverlayBaseVM
    {
        #region Constructors
        public VolumeAdjustVM(
            IDisplayManagerBase info,
            Action<object> closedCallback = null)
            : base(
                  ToolControlSystem.LocalizedText.GUIStrings.Volume,
                  info) 
        {
            this.PlaySoundCommand = info.CommandFactory.Create(
                x => PlaySoundCommandExecute(),
                ConditionLocations.VolumeAdjustVM_PlaySound);

            mClosedCallback = closedCallback;
            // If the volume cannot be read, the error is logged and the initial level stays at 0,
            // so the slider opens at 0.
            try 
            {
                this.mInitialVolumeLevel = Common.AudioManager.GetMasterVolume();
            }
            catch (Exception ex)
            {
                Common.Log.Write(ex);
            }
            // The field is set directly rather than through the setter, so opening the overlay
            // writes no volume.
            this.mVolumeSliderLevel = this.mInitialVolumeLevel;
        }

        #endregion Constructors

        #region Properties

        public ICommand PlaySoundCommand
        {
            get;
        }

        public float MaxVolumeLevel
        {
            get;
        } = 100;

        /// <summary>
        /// Never assigned, so it is always 0, giving a slider range of 0 to 100.
        /// </summary>
        public float MinVolumeLevel
        {
            get;
        }

        public float VolumeSliderLevel
        {
            get
            {
                return this.mVolumeSliderLevel;
            }
            set
            {
                // The field changes only if SetMasterVolume succeeds. The notification is raised
                // either way, so after a failure the bound slider reads back the previous level.
                ExceptionHelper.ExceptionDisplayHandler(
                    ConditionLocations.VolumeAdjustVM_VolumeChanged,
                    this.Info,
                    () =>
                    {
                        Common.AudioManager.SetMasterVolume(value);
                        this.mVolumeSliderLevel = value;
                    });

                this.OnPropertyChanged(nameof(VolumeSliderLevel));
            }
        }
        #endregion Properties

        #region Methods
        private void PlaySoundCommandExecute()
        {
            this.Info.EventManager.GetEvent<SoundRequestEvent>()
                .Publish(new SoundInfo(SoundFiles.Tada));
        }

        /// <summary>
        /// Cancel only logs the difference, for example from 40 to 65; the volume already applied
        /// through the slider stays in effect.
        /// </summary>
        protected override void CancelCommandExecute()
        {
            if (this.mVolumeSliderLevel != this.mInitialVolumeLevel)
            {
                Common.Log.Write($"User changed volume from {this.mInitialVolumeLevel} to {this.mVolumeSliderLevel}");
            }
            base.CancelCommandExecute();
        }

        /// <summary>
        /// The callback runs after the base finish logic and always receives null.
        /// </summary>
        protected override void OnFinished()
        {
            base.OnFinished();
            this.mClosedCallback?.Invoke(null);
        }
        #endregion Methods

        #region Fields
        private readonly float
            mInitialVolumeLevel;
        private readonly Action<object> mClosedCallback;
        private float mVolumeSliderLevel;
        #endregion Fields
    }
}
