/*
 * Drives an overlay where the user picks which tool belongs in a pocket. The constructor builds
 * the observable choice list on the UI thread, loads the pocket's highlight rectangle from the
 * database and wires three commands. Subclasses supply the selection handling, and every exit goes
 * through Finish, which reports success or cancel to the caller's callback once. The overlay can
 * open in a single-choice confirm mode with its own message, and the user can switch from it to
 * the full list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Input;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Database;
using System.Windows.Media;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// Abstract VM for tool prompting and confirmation dialogues
    /// </summary>
    public abstract class AbstractPickToolForPocket<T> : AbstractOverlayVM where T : IPickToolForPocketInfo
    {
        /// <summary>
        /// Backing field for the mode flag; its setter also swaps the on-screen message.
        /// </summary>
        private bool mSingleChoiceConfirmMode;
        private readonly bool mDefaultToSingleChoiceMode;
        private Rectangle mRoiOutline;
        private IScreenObject mTopItem;
        private string mUserMessage;
        protected readonly IDeviceInfo mInfo;
        private Action<bool> mCallback;
        /// <summary>
        /// Falls back to the default message when no single-choice text is given, so toggling the
        /// mode then leaves the message unchanged.
        /// </summary>
        private readonly string mSingleChoiceUserMessage;
        private readonly string mDefaultUserMessage;


        #region Display properties

        public ImageSource DrawerImageSource { get; }

        /// <summary>
        /// Flag for showing single option item confirmation screen
        /// </summary>
        public bool SingleChoiceConfirmMode
        {
            get { return mSingleChoiceConfirmMode; }
            set { mSingleChoiceConfirmMode = value;
                // Keeps the message in step with the mode: true shows the single-choice text,
                // false the default text.
                UserMessage = value ? mSingleChoiceUserMessage : mDefaultUserMessage;
                OnPropertyChanged(nameof(SingleChoiceConfirmMode));
            }
        }

        /// <summary>
        /// Roi being highlighted
        /// </summary>
        public Rectangle RoiOutline
        {
            get { return mRoiOutline; }
            set
            { 
                mRoiOutline = value;
                OnPropertyChanged(nameof(RoiOutline));
            }
        }

        public ObservableCollectionRange<T> Items { get; private set; }

        /// <summary>
        /// Top item, for scroll focus
        /// </summary>
        public IScreenObject TopItem
        {
            get { return mTopItem; }
            // Raises change notification only when the reference actually changes, so setting the
            // same item again does not re-trigger scroll focus.
            set { if (mTopItem != value) { mTopItem = value; OnPropertyChanged(nameof(TopItem)); } }
        }

        public string UserMessage { get { return mUserMessage; } set { mUserMessage = value; OnPropertyChanged(nameof(UserMessage)); } }

        public string CancelButtonText { get; }

        #endregion

        public AbstractPickToolForPocket(List<T> choices, ImageSource drawerImage, IDeviceInfo info, string userMessage, string cancelButtonText, int initialPocketId, Action<bool> callback, bool defaultToSingleChoiceMode = false, string singleChoiceMessage = null)
            : base(info)
        {
            mInfo = info;
            DrawerImageSource = drawerImage;
            mCallback = callback;
            mDefaultToSingleChoiceMode = defaultToSingleChoiceMode;
            
            mDefaultUserMessage = userMessage;
            mSingleChoiceUserMessage = singleChoiceMessage ?? userMessage;

            // The collection is created on the UI thread because the view binds to it; per the
            // helper's name, exceptions from this step are raised on the constructing thread.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // The collection's callback receives the items and points scroll focus at the
                // first one, or null when the list is empty.
                Items = new ObservableCollectionRange<T>(choices, (items) =>
                {
                    //focus on top item
                    TopItem = items.FirstOrDefault();
                });
            });
            
            UserMessage = userMessage;
            // Assigning the mode after the message lets the mode setter pick the final text, so
            // the message shown depends on the single-choice default.
            SingleChoiceConfirmMode = mDefaultToSingleChoiceMode;
            CancelButtonText = cancelButtonText;

            // This queries the database during construction, so an unreachable database makes the
            // constructor throw.
            UpdateRoiForPocket(initialPocketId);

            #region commands

            // The command parameter is cast to T, so the view must bind a choice of type T;
            // selection is always enabled.
            SelectItemCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.PickToolOverlaySelectOption, GuiShared.HandlerType.DisplayOverlay)
            {
                ExecuteDelegate = (x) => SelectItemCommandExecute((T)x),
                CanExecuteDelegate = (x) => true
            };

            // Enabled only while in single-choice mode; running it drops to the full list and
            // restores the default message.
            ShowMultipleChoicesCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.PickToolOverlayMultipleChoices, GuiShared.HandlerType.DisplayOverlay)
            {
                ExecuteDelegate = x => { SingleChoiceConfirmMode = false; },
                CanExecuteDelegate = x => SingleChoiceConfirmMode
            };

            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolConfirmOverlayGoBack, GuiShared.HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => CancelCommandCanExecute,
                ExecuteDelegate = x => CancelExecute()
            };

            #endregion
        }

        /// <summary>
        /// Opens a connection, reads the ROI for the pocket, and disposes the connection before
        /// using the result. A pocket with no ROI gives a 0×0 rectangle at the origin, so nothing
        /// visible is outlined.
        /// </summary>
        protected void UpdateRoiForPocket(int pocketId)
        {
            WcfRoi roi;
            using (var db = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                db.Open();
                roi = (new Database.Getters.WcfRoiGetter(db)).GetByPocketId(pocketId);
            }

            if (roi != null)
            {
                //expand the roi x width into device screen real estate if possible
                roi.ExpandForVisibilityDevice();

                RoiOutline = new Rectangle(roi.X, roi.Y, roi.Width, roi.Height);
            }
            else
            {
                //create default invisible outline
                RoiOutline = new Rectangle(0, 0, 0, 0);
            }
        }

        #region Commands

        /// <summary>
        /// Subclasses can override this to disable the cancel command; here cancel is always
        /// allowed.
        /// </summary>
        public virtual bool CancelCommandCanExecute
        {
            get { return true; }
        }

        #region Commands

        private void CancelExecute()
        {
            Finish(false);
        }

        protected abstract void SelectItemCommandExecute(T selectedChoice);

        #endregion

        #endregion

        #region Callback and event helpch helpers

        /// <summary>
        /// Closes the overlay - calls callback
        /// </summary>
        protected virtual void Finish(bool successfulFinish)
        {
            // OnFinished runs before the callback so the overlay is torn down before the caller
            // reacts to the result.
            OnFinished();
            mCallback?.Invoke(successfulFinish);
            // Clearing the callback means a second Finish (for example a cancel after a selection)
            // does not report a result again.
            mCallback = null;
        }
        #endregion

        public ICommand SelectItemCommand { get; }
        public ICommand CancelCommand { get; }

        public ICommand ShowMultipleChoicesCommand { get; }
    }
}
