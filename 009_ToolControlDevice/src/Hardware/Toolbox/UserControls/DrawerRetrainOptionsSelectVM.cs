using System;
using Common;
using Database;
using Database.Update;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    /// <summary>
    /// This overlay collects retraining options for one drawer and reports them through the
    /// callback as DrawerRetrainModes flags.
    /// </summary>
    public class DrawerRetrainOptionsSelectVM: AbstractStandardDeviceOverlayVM
    {
        //Callback for caller view model
        private readonly Action<DrawerRetrainSelectorMenuVM.DrawerRetrainModes, int> mCallback;

        //Drawer number
        private readonly int mDrawerNumber;

        //Whether full training is selected
        private bool mFullTraining;

        //Whether absent/detect training is selected
        private bool mTrainAbsent;

        //Whether present training is selected
        private bool mTrainPresent;

        //Whether to re-record the training image
        private bool mUpdateTrainingImage;

        /// <summary>
        /// view model for drawer training options select view
        /// </summary>
        /// <param name="info">device interface for hardware and storage</param>
        /// <param name="callback">callback on mode selection or cancellation</param>
        public DrawerRetrainOptionsSelectVM(int drawerNumber, IDeviceInfo info, Action<DrawerRetrainSelectorMenuVM.DrawerRetrainModes, int> callback)
            :base($"{GUIStrings.SelectDrawerTrainingOptions} ({drawerNumber})", info)
        {
            // The callback is invoked on both finish and cancel, with None meaning cancel.
            mCallback = callback;
            // The drawer number is returned with the mode so the caller knows which drawer to
            // train.
            mDrawerNumber = drawerNumber;

            // The connection is opened only for this lookup and disposed when the constructor
            // returns.
            using (var db = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                // The query must run on an open connection.
                db.Open();
                //Query database for drawer data to see if we can do anything besides full retraining
                WcfDrawerData data = new DrawerDataDb(db).GetByDrawerNumber(drawerNumber);
                // A missing record, or one lacking either camera or signature training, leaves
                // full training as the only choice.
                if (data == null ||
                    !data.ValidCameraTraining || !data.ValidSignatureTraining)
                {
                    //Not trained (or partially so), can only do full mode
                    OnlyFullTrainingSupported = true;
                    // Setting FullTraining through the property also turns on the absent, present
                    // and image options, and raises change notifications.
                    FullTraining = true;
                }
                else
                {
                    // Only drawers with both camera and signature training reach this branch, and
                    // all options start cleared for the user to pick.
                    OnlyFullTrainingSupported = false;
                    //Otherwise do the user input ceremony
                }
            }
        }

        /// <summary>
        /// If this is true, user is presented with "No other options available" and full
        /// retraining is the only option available
        /// </summary>
        public bool OnlyFullTrainingSupported { get; }

        /// <summary>
        /// Whether this drawer needs full retraining (front and back)
        /// </summary>
        public bool FullTraining
        {
            // Clearing FullTraining does not clear the options it turned on.
            get => mFullTraining;
            set
            {
                mFullTraining = value;
                if (value)
                {
                    // Full training implies every partial option, so those checkboxes show as
                    // selected.
                    TrainAbsent = true;
                    TrainPresent = true;
                    UpdateTrainingImage = true;
                }
                OnPropertyChanged(nameof(FullTraining));
            }
        }

        /// <summary>
        /// Whether the absent foam segmentation/auto mode needs re-training
        /// </summary>
        public bool TrainAbsent
        {
            get => mTrainAbsent;
            set
            {
                // Setting TrainAbsent has no side effects on the other options.
                mTrainAbsent = value; OnPropertyChanged(nameof(TrainAbsent));
            }
        }

        /// <summary>
        /// Whether the tool present foam segmentation/high sensitivity mode needs re-training
        /// </summary>
        public bool TrainPresent
        {
            get => mTrainPresent;
            set
            {
                // Clearing TrainPresent leaves UpdateTrainingImage as it was.
                mTrainPresent = value;
                if (value)
                {
                    // Present training always re-records the training image, so it is forced on.
                    UpdateTrainingImage = true;
                }
                OnPropertyChanged(nameof(TrainPresent));
            }
        }

        /// <summary>
        /// Whether to update the customer training image take from this current empty state
        /// </summary>
        public bool UpdateTrainingImage
        {
            get => mUpdateTrainingImage;
            set
            {
                // UpdateTrainingImage can be cleared on its own even after TrainPresent set it.
                mUpdateTrainingImage = value; OnPropertyChanged(nameof(UpdateTrainingImage));
            }
        }

        /// <summary>
        /// Called on finish button selection
        /// </summary>
        /// <returns>whether any option is selected</returns>
        protected override bool FinishCommandCanExecute()
        {
            // Finish is disabled until at least one option is chosen, so FinishCommandExecute
            // never reports None by that path.
            return FullTraining || TrainAbsent || TrainPresent || UpdateTrainingImage;
        }

        /// <summary>
        /// End this overlay without launching more training
        /// </summary>
        protected override void CancelCommandExecute()
        {
            // The base cancel runs first, then the caller gets None, which it treats as cancelled.
            base.CancelCommandExecute();
            mCallback?.Invoke(DrawerRetrainSelectorMenuVM.DrawerRetrainModes.None, mDrawerNumber);
        }

        /// <summary>
        /// launch retraining mode selected by the user
        /// </summary>
        protected override void FinishCommandExecute()
        {
            //Convert options screen selections into parameters for training
            DrawerRetrainSelectorMenuVM.DrawerRetrainModes mode = DrawerRetrainSelectorMenuVM.DrawerRetrainModes.None;
            // Full training maps to Cameras alone, and the partial flags are not added even if
            // they are set.
            if (FullTraining)
            {
                // For example, with all four options set, the mode is Cameras (0x10), not 0x1E.
                mode |= DrawerRetrainSelectorMenuVM.DrawerRetrainModes.Cameras;
            }
            else
            {
                if (TrainAbsent)
                {
                    mode |= DrawerRetrainSelectorMenuVM.DrawerRetrainModes.Absent;
                }

                if (TrainPresent)
                {
                    mode |= DrawerRetrainSelectorMenuVM.DrawerRetrainModes.Present;
                }

                if (UpdateTrainingImage)
                {
                    mode |= DrawerRetrainSelectorMenuVM.DrawerRetrainModes.TrainingImage;
                }
            }

            // The overlay closes before the callback, which may launch the next training screen.
            base.FinishCommandExecute();
            mCallback?.Invoke(mode, mDrawerNumber);
        }
    }
}
