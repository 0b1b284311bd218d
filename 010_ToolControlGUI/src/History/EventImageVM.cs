/*
 * Builds the image panel state for one selected history event and exposes it to a WPF view through
 * change-notifying properties. A caller passes the event and its session to
 * OnSelectedEventDisplayChanged, which stores both and runs Refresh. Refresh uses the event
 * columns and the device location type to decide whether the left and right images are drawer
 * open/closed, tambour before/after, or absent. It then picks a single event image for security
 * camera or verification events, and finally loads a tool region of interest. Image getters are
 * created once and reused across events, and the export commands save from whichever getter the
 * current mode points at.
 */
using Common;
using Database;
using Database.Getters;
using GuiShared;
using GuiShared.ViewModels;
using QRCoder;
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement;
using ToolControlGUI.Shared.Images;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using static ToolControlReports.EventHistoryReport;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Rectangle = System.Drawing.Rectangle;

namespace ToolControlGUI.History
{
    /// <summary>
    /// View model for managing event images.
    /// This includes switching between types (i.e. drawer images, tambour before/after, or portal unlocked images),
    /// and managing the available commands for exporting these images
    /// </summary>
    public class EventImageVM : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Shared context: the database connection string, error handler factory, user-defined
        /// field cache and service interfaces. It is also handed to each image getter and overlay
        /// created here.
        /// </summary>
        private readonly IDisplayManagerInfo mInfo;

        /// <summary>
        /// Last event passed to OnSelectedEventDisplayChanged. Refresh reads it from here rather
        /// than taking it as an argument, and a null value makes Refresh return without changing
        /// anything.
        /// </summary>
        private EventLogIds mSelectedEventDisplay;

        /// <summary>
        /// Session of the selected event. Drawer images need it; when it is null, both sides show
        /// the session-not-complete message.
        /// </summary>
        private WcfSession mSelectedSessionInfo;

        /// <summary>
        /// Region of interest last fetched from the service. It is compared by ID, so selecting
        /// another event with the same ROI ID does not call the service again.
        /// </summary>
        private WcfRoi mLastRoiCached;

        /// <summary>
        /// One getter per image kind, each created on first use and afterwards updated through
        /// RefreshIfRequired, so switching between events reuses the same objects. The export
        /// commands read these fields to choose what to save.
        /// </summary>
        private ArchiveImageGetter mOpenImageGetter;
        private ArchiveImageGetter mCloseImageGetter;
        private TambourBeforeImageGetter mTambourBeforeImageGetter;
        private TambourAfterImageGetter mTambourAfterImageGetter;
        private PortalImageGetter mPortalImageGetter;
        private VerificationImageCaptureGetter mVerificationImageCaptureGetter;
        /// <summary>
        /// Getter behind the current single event image, either the portal or the verification
        /// getter. It is null when no device serial number was found, and the event image export
        /// uses it.
        /// </summary>
        private AbstractImageGetter mActiveEventImageGetter;

        /// <summary>
        /// Fixed labels for the show/hide toggle of the archive image panel, built once from
        /// localized strings.
        /// </summary>
        public string ShowImagesString { get; } = GUIStrings.Show + ": " + GUIStrings.ArchiveImage;
        public string HideImagesString { get; } = GUIStrings.Hide + ": " + GUIStrings.ArchiveImage;

        /// <summary>
        /// Starts as the bare None text; after the first assignment it always carries the Highlight
        /// prefix.
        /// </summary>
        private string mToolHighliteDetailsString = GUIStrings.None;
        public string ToolHighliteDetailsString
        {
            get => mToolHighliteDetailsString;
            // Stores the localized Highlight text, a colon and the value, so the getter does not
            // return what was assigned. For example, assigning "Wrench 12" stores "<Highlight>:
            // Wrench 12", and assigning that result back would add the prefix twice. Equality is
            // checked on the prefixed text, so repeating the same tool raises no notification.
            set
            {
                string insertString = GUIStrings.Highlight + ": " + value;

                if (mToolHighliteDetailsString != insertString)
                {
                    mToolHighliteDetailsString = insertString;
                    OnPropertyChanged(nameof(ToolHighliteDetailsString));
                }
            }
        }

        /// <summary>
        /// Single-entry cache of the last location/device pair, used by GetDeviceInfo. It starts
        /// empty, and an entry whose location came back null never produces a hit.
        /// </summary>
        private (WcfLocation Location, WcfDevice Device) mLastDevice = (null, null);

        /// <summary>
        /// Each command's CanExecute only checks that its matching image source is non-null, so an
        /// export is offered only while that image is displayed.
        /// </summary>
        public EventImageVM(IDisplayManagerInfo info)
        {
            mInfo = info;

            ExportLeftImageCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory,
                ConditionLocations.EventImageVM_ExportLeftImageCommand)
            {
                CanExecuteDelegate = x => ExportLeftImageCommandCanExecute(),
                ExecuteDelegate = x => ExportLeftImageCommandExecute()
            };

            ExportRightImageCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory,
                ConditionLocations.EventImageVM_ExportRightImageCommand)
            {
                CanExecuteDelegate = x => ExportRightImageCommandCanExecute(),
                ExecuteDelegate = x => ExportRightImageCommandExecute()
            };

            ExportEventImageCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory,
                ConditionLocations.EventImageVM_ExportEventImageCommand)
            {
                CanExecuteDelegate = x => ExportEventImageCommandCanExecute(),
                ExecuteDelegate = x => ExportEventImageCommandExecute()
            };
        }

        /// <summary>
        /// Both values are stored before Refresh because Refresh works from the fields. Passing a
        /// null event leaves the previously shown images in place, since Refresh returns
        /// immediately.
        /// </summary>
        public void OnSelectedEventDisplayChanged(EventLogIds selectedEventDisplay, WcfSession selectedSession)
        {
            mSelectedEventDisplay = selectedEventDisplay;
            mSelectedSessionInfo = selectedSession;

            Refresh();
        }

        /// <summary>
        /// Both helpers go through GetDeviceInfo, so the tambour branch can call them several times
        /// per refresh while querying the database once.
        /// </summary>
        private WcfLocation GetDeviceLocation(int deviceId)
        {
            return GetDeviceInfo(deviceId).Location;
        }

        private WcfDevice GetDevice(int deviceId)
        {
            return GetDeviceInfo(deviceId).Device;
        }

        /// <summary>
        /// The same ID serves as the location primary key and as the inventory location ID of the
        /// device. A hit requires a non-null cached location with a matching ID; otherwise a new
        /// connection is opened and both lookups run, and either result may be null.
        /// </summary>
        private (WcfLocation Location, WcfDevice Device) GetDeviceInfo(int deviceId)
        {
            if (mLastDevice.Location?.Id == deviceId)
            {
                return mLastDevice;
            }

            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();

                var location = new WcfLocationGetter(conn).GetByPrimaryKey(deviceId);
                var device = new WcfDeviceGetter(conn).GetByInventoryLocationId(deviceId);

                // The cache is replaced even when the lookups return null, so a later call with
                // another ID always queries again.
                mLastDevice = (Location: location, Device: device);
            }

            return mLastDevice;
        }

        /// <summary>
        /// Runs its steps in a fixed order: highlight text, left/right images, event image, then
        /// ROI. The ROI step depends on retrievedImageSources and ShowEventImage, which the earlier
        /// steps set. The whole body is passed to ExceptionDisplayHandler with the Refresh
        /// condition location.
        /// </summary>
        private void Refresh()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.EventImageVM_Refresh, mInfo, () =>
            {
                // Copied into a local so the lambdas built below keep this event even if the field
                // is replaced while they are pending.
                var selectedEvent = mSelectedEventDisplay;

                // With the archive display disabled, nothing is cleared and the last images stay
                // as they were.
                if (selectedEvent == null || !ArchiveImageDisplayEnabled)
                {
                    return;
                }

                if (selectedEvent.ToolID != null)
                {
                    using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        conn.Open();

                        var tool = new ToolDisplayGetter(conn, mInfo.UserDefinedFieldCache).GetByPrimaryKey(selectedEvent.ToolID.Value);
                        // When the tool row is missing, the raw ID and the ToolID label are used
                        // instead; for example, ID 57 shows as "57(<ToolID text>)".
                        ToolHighliteDetailsString = tool?.GetFlattenedPrimaryAndDetailedString() ??
                                                    $"{selectedEvent.ToolID}({GUIStrings.ToolID})";
                    }

                }
                else
                {
                    ToolHighliteDetailsString = GUIStrings.None;
                }

                // Becomes true when at least one left or right image loads. The ROI step runs only
                // when it is true.
                var retrievedImageSources = false;

                // Nullable device column shared by the drawer and tambour conditions; both
                // conditions check it before reading .Value.
                var deviceId = selectedEvent.Items[EventLogIds.EventLogIdColumns.DeviceID];

                // Drawer images need a panel, a person and a device whose location is an optical
                // toolbox. Only the location type decides between this branch and the
                // tambour branch.
                if (selectedEvent.Items[EventLogIds.EventLogIdColumns.Drawer] > 0 && selectedEvent.Items[EventLogIds.EventLogIdColumns.EmployeeID] != null && deviceId != null &&
                    GetDeviceLocation(deviceId.Value)?.LocationType == LocationTypes.OpticalToolBox)
                {
                    // Drawer mode hides the single event image first; the event image step below
                    // may turn it on again for the same event.
                    ShowEventImage = false;
                    EventImageSource = null;
                    LeftImageTitle = GUIStrings.DrawerOpenImage;
                    RightImageTitle = GUIStrings.DrawerClosedImage;
                    // Images are cleared only when switching from tambour mode, so no tambour
                    // image remains under drawer titles. Within drawer mode the old images stay
                    // until a getter reports a change.
                    if (!IsDrawerImage)
                    {
                        LeftImageSource = null;
                        RightImageSource = null;
                    }
                    IsDrawerImage = true;

                    // Non-null here, because the condition required Drawer > 0 and a null column
                    // fails that comparison.
                    var panelId = selectedEvent.Items[EventLogIds.EventLogIdColumns.Drawer].Value;

                    if (mSelectedSessionInfo != null)
                    {
                        // The open getter is built with false and the closed getter with true,
                        // matching the left and right titles set above.
                        if (mOpenImageGetter == null)
                        {
                            mOpenImageGetter = new ArchiveImageGetter(mSelectedSessionInfo, panelId, false, mInfo);
                            LeftImageSource = mOpenImageGetter.ImageSource;
                        }
                        else if (mOpenImageGetter.RefreshIfRequired(mSelectedSessionInfo, panelId, false) || LeftImageSource == null)
                        {
                            // The image is re-read when RefreshIfRequired reports a change, or
                            // when the displayed source was cleared earlier (for example by a mode
                            // switch) even though the getter is unchanged.
                            LeftImageSource = mOpenImageGetter.ImageSource;
                        }

                        // Either side loading is enough to set retrievedImageSources; each side
                        // keeps its own error text.
                        if (LeftImageSource == null)
                        {
                            LeftImageErrorMessage = GUIStrings.CouldNotLoadImageForEvent;
                        }
                        else
                        {
                            retrievedImageSources = true;
                            LeftImageErrorMessage = string.Empty;
                        }

                        if (mCloseImageGetter == null)
                        {
                            mCloseImageGetter = new ArchiveImageGetter(mSelectedSessionInfo, panelId, true, mInfo);
                            RightImageSource = mCloseImageGetter.ImageSource;
                        }
                        else if (mCloseImageGetter.RefreshIfRequired(mSelectedSessionInfo, panelId, true) ||
                                 RightImageSource == null)
                        {
                            RightImageSource = mCloseImageGetter.ImageSource;
                        }

                        if (RightImageSource == null)
                        {
                            RightImageErrorMessage = GUIStrings.CouldNotLoadImageForEvent;
                        }
                        else
                        {
                            retrievedImageSources = true;
                            RightImageErrorMessage = string.Empty;
                        }
                    }
                    else
                    {
                        // Without a session no getter is touched, so the getters keep the event
                        // they last held until the next drawer event with a session.
                        LeftImageErrorMessage = GUIStrings.SessionNotCompleteForEvent;
                        RightImageErrorMessage = GUIStrings.SessionNotCompleteForEvent;
                        RightImageSource = null;
                        LeftImageSource = null;
                    }

                }
                else if ((selectedEvent.Items[EventLogIds.EventLogIdColumns.ActionID] == (int)LogActions.ToolIssued ||
                         selectedEvent.Items[EventLogIds.EventLogIdColumns.ActionID] == (int)LogActions.ToolReturned ||
                         selectedEvent.Items[EventLogIds.EventLogIdColumns.ActionID] == (int)LogActions.ToolIssuedCancelled) &&
                         selectedEvent.ToolID != null && deviceId != null &&
                         GetDeviceLocation(deviceId.Value)?.LocationType == LocationTypes.RotaryTambour)
                {
                    // Mirror of the drawer branch for issue, return and cancelled-issue events at
                    // a rotary tambour location: images are cleared only when coming from drawer
                    // mode.
                    ShowEventImage = false;
                    EventImageSource = null;
                    LeftImageTitle = GUIStrings.BeforeImage;
                    RightImageTitle = GUIStrings.AfterImage;
                    if (IsDrawerImage)
                    {
                        LeftImageSource = null;
                        RightImageSource = null;
                    }
                    IsDrawerImage = false;

                    // The tambour getters are keyed by device serial number, event time and tool
                    // ID. GetDevice is answered from the cache that GetDeviceLocation filled in
                    // the branch condition, because that location was non-null there.
                    if (mTambourBeforeImageGetter == null)
                    {
                        mTambourBeforeImageGetter = new TambourBeforeImageGetter(GetDevice(deviceId.Value).SerialNumber,
                            selectedEvent.EventTime,
                            selectedEvent.ToolID.Value, mInfo);
                        LeftImageSource = mTambourBeforeImageGetter.ImageSource;
                    }
                    else if (mTambourBeforeImageGetter.RefreshIfRequired(GetDevice(deviceId.Value).SerialNumber,
                                 selectedEvent.EventTime, selectedEvent.ToolID.Value) || LeftImageSource == null)
                    {
                        LeftImageSource = mTambourBeforeImageGetter.ImageSource;
                    }

                    if (LeftImageSource == null)
                    {
                        LeftImageErrorMessage = GUIStrings.CouldNotLoadImageForEvent;
                    }
                    else
                    {
                        retrievedImageSources = true;
                        LeftImageErrorMessage = string.Empty;
                    }

                    if (mTambourAfterImageGetter == null)
                    {
                        mTambourAfterImageGetter = new TambourAfterImageGetter(GetDevice(deviceId.Value).SerialNumber,
                            selectedEvent.EventTime,
                            selectedEvent.ToolID.Value, mInfo);
                        RightImageSource = mTambourAfterImageGetter.ImageSource;
                    }
                    else if (mTambourAfterImageGetter.RefreshIfRequired(GetDevice(deviceId.Value).SerialNumber,
                                 selectedEvent.EventTime, selectedEvent.ToolID.Value) || RightImageSource == null)
                    {
                        RightImageSource = mTambourAfterImageGetter.ImageSource;
                    }

                    if (RightImageSource == null)
                    {
                        RightImageErrorMessage = GUIStrings.CouldNotLoadImageForEvent;
                    }
                    else
                    {
                        retrievedImageSources = true;
                        RightImageErrorMessage = string.Empty;
                    }
                }
                else
                {
                    // Reached by every other event, including drawer events at a non-optical
                    // location and tool events at a non-tambour location. Resetting IsDrawerImage
                    // makes the next drawer event clear the images again.
                    LeftImageErrorMessage = GUIStrings.ImageNotAssociatedWithEvent;
                    RightImageErrorMessage = GUIStrings.ImageNotAssociatedWithEvent;
                    RightImageSource = null;
                    LeftImageSource = null;
                    IsDrawerImage = false;
                }

                // Chosen by action. The delegate is invoked only after a device serial number is
                // found, so EventImageLabel changes only in that case.
                Func<string, AbstractImageGetter> getImagesDelegate = null;

                // Expects a non-null action column, since the explicit cast from the nullable
                // column would throw otherwise. Actions other than the three listed leave the
                // delegate null.
                switch ((LogActions)selectedEvent.Items[EventLogIds.EventLogIdColumns.ActionID])
                {
                    case LogActions.SecurityCameraImage:
                        getImagesDelegate = (serialNumber) =>
                        {
                            EventImageLabel = GUIStrings.SecurityImage;
                            if (mPortalImageGetter == null)
                            {
                                mPortalImageGetter =
                                    new PortalImageGetter(serialNumber, selectedEvent.EventTime, mInfo);
                            }
                            else
                            {
                                // The result is not checked: PortalImageGetter rebuilds its
                                // request for any non-null serial number, and a null serial number
                                // never reaches this call.
                                mPortalImageGetter.RefreshIfRequired(
                                    serialNumber, selectedEvent.EventTime);
                            }

                            return mPortalImageGetter;
                        };
                        break;
                    // Verification Image
                    case LogActions.IssueVerifiedImage:
                    case LogActions.ReturnVerifiedImage:
                        getImagesDelegate = (serialNumber) =>
                        {
                            EventImageLabel = GUIStrings.VerificationImage;
                            // Verification captures exist only for verification events with a
                            // tool and a verification id. Otherwise null is returned, and the UI
                            // shows "could not load" rather than "not associated".
                            if (selectedEvent.ToolID == null ||
                                selectedEvent.Items[EventLogIds.EventLogIdColumns.DataType] !=
                                (int)EventLogDataTypes.Verifications ||
                                selectedEvent.Items[EventLogIds.EventLogIdColumns.DataIdIs] == null)
                            {
                                return null;
                            }

                            // Same create-once-then-refresh pattern, using the verification ID
                            // from the DataIdIs column checked above.
                            if (mVerificationImageCaptureGetter == null)
                            {
                                mVerificationImageCaptureGetter =
                                    new VerificationImageCaptureGetter(
                                        serialNumber,
                                        selectedEvent.EventTime,
                                        selectedEvent.ToolID.Value,
                                        selectedEvent.Items[EventLogIds.EventLogIdColumns.DataIdIs].Value,
                                        mInfo);
                            }
                            else
                            {
                                mVerificationImageCaptureGetter.RefreshIfRequired(
                                    serialNumber,
                                    selectedEvent.EventTime,
                                    selectedEvent.ToolID.Value,
                                    selectedEvent.Items[EventLogIds.EventLogIdColumns.DataIdIs].Value);
                            }

                            return mVerificationImageCaptureGetter;
                        };
                        break;
                }

                // The event image uses the device of the LocationSourceID column, not the DeviceID column
                // used by the drawer and tambour branches.
                if (getImagesDelegate != null && selectedEvent.Items[EventLogIds.EventLogIdColumns.LocationSourceID] != null)
                {
                    // Set before the serial number lookup, so it stays true when the serial number
                    // or the image is missing; only the error text then reports the failure.
                    ShowEventImage = true;

                    string deviceSerialNumber = null;
                    using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        conn.Open();
                        var deviceGetter = new WcfDeviceGetter(conn);

                        var device = deviceGetter.GetByInventoryLocationId(selectedEvent.Items[EventLogIds.EventLogIdColumns.LocationSourceID].Value);
                        deviceSerialNumber = device?.SerialNumber;
                    }

                    // Without a serial number the previous getter is dropped rather than kept, and
                    // EventImageSource becomes null.
                    if (deviceSerialNumber != null)
                    {
                        mActiveEventImageGetter = getImagesDelegate(deviceSerialNumber);
                    }
                    else
                    {
                        mActiveEventImageGetter = null;
                    }

                    EventImageSource = mActiveEventImageGetter?.ImageSource;

                    if (EventImageSource == null)
                    {
                        EventImageErrorMessage = GUIStrings.CouldNotLoadImageForEvent;
                    }
                    else
                    {
                        EventImageErrorMessage = string.Empty;
                    }
                }
                else
                {
                    // Events without a qualifying action or without a LocationSourceID get the
                    // not-associated message.
                    EventImageSource = null;
                    EventImageErrorMessage = GUIStrings.ImageNotAssociatedWithEvent;
                }

                // The ROI belongs only to the left/right images. While the event image is shown,
                // ToolRoiIsActive keeps its current value.
                if (ToolROIDisplayEnabled && !ShowEventImage)
                {
                    if (selectedEvent.Items[EventLogIds.EventLogIdColumns.RoiID] != null && retrievedImageSources)
                    {
                        bool cacheRefreshed = false;

                        // The service is called only when the ROI ID differs from the cached one.
                        // cacheRefreshed becomes true only if GetRoiInfo returned, so a failed
                        // call leaves the old cache and the flag unchanged.
                        if (mLastRoiCached == null || mLastRoiCached.ID != selectedEvent.Items[EventLogIds.EventLogIdColumns.RoiID].Value)
                        {
                            mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.EventImageVMRefreshRoi, () =>
                            {
                                mLastRoiCached = mInfo.ServiceInterface.GetRoiInfo(
                                    selectedEvent.Items[EventLogIds.EventLogIdColumns.RoiID].Value);
                                cacheRefreshed = true;
                            }, false);
                        }

                        // The rectangle is rebuilt when the ROI is newly activated or the cache
                        // changed. For example, an ROI with X=10, Y=20, Width=30, Height=40
                        // becomes Rectangle(10, 20, 30, 40).
                        if ((!ToolRoiIsActive || cacheRefreshed) && mLastRoiCached != null)
                        {
                            ToolROI = new Rectangle(mLastRoiCached.X, mLastRoiCached.Y, mLastRoiCached.Width, mLastRoiCached.Height);
                        }

                        // Changing this from false to true calls Refresh again. In that nested
                        // pass the ROI is already active and the cache unchanged, so ToolROI is
                        // not rebuilt, and the setter's equality check stops further recursion.
                        ToolRoiIsActive = true;   
                    }
                    else
                    {
                        // No ROI ID or no loaded image turns the overlay off.
                        ToolRoiIsActive = false;
                    }
                }
            }, null);
        }

        private bool mShowEventImage = false;
        public bool ShowEventImage
        {
            get => mShowEventImage;
            set
            {
                if (mShowEventImage != value)
                {
                    mShowEventImage = value;
                    OnPropertyChanged(nameof(ShowEventImage));
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, including the repeated null assignments
        /// Refresh makes. The event image export's CanExecute reads this property.
        /// </summary>
        private ImageSource mEventImageSource;
        public ImageSource EventImageSource
        {
            get => mEventImageSource;
            set
            {
                mEventImageSource = value;
                OnPropertyChanged(nameof(EventImageSource));
            }
        }

        private string mEventImageLabel;
        public string EventImageLabel
        {
            get => mEventImageLabel;
            set
            {
                mEventImageLabel = value;
                OnPropertyChanged(nameof(EventImageLabel));
            }
        }

        private string mEventImageErrorMessage = string.Empty;
        public string EventImageErrorMessage
        {
            get => mEventImageErrorMessage;
            set
            {
                mEventImageErrorMessage = value;
                OnPropertyChanged(nameof(EventImageErrorMessage));
            }
        }

        /// <summary>
        /// The field is written before Refresh because Refresh checks this property first. Turning
        /// it off also turns ROI display off, which in turn sets ToolRoiIsActive to false. There is
        /// no equality check, so setting it to true again repeats the Refresh.
        /// </summary>
        private bool mArchiveImageDisplayEnabled = true;
        public bool ArchiveImageDisplayEnabled
        {
            get => mArchiveImageDisplayEnabled;
            set
            {
                mArchiveImageDisplayEnabled = value;

                if(value)
                {
                    Refresh();
                }
                else
                {
                    ToolROIDisplayEnabled = false;
                }

                OnPropertyChanged("ArchiveImageDisplayEnabled");
            }
        }

        private bool mToolRoiIsActive;
        public bool ToolRoiIsActive
        {
            get => mToolRoiIsActive;
            // The field is assigned before Refresh, so when Refresh sets this property to true
            // again it sees no change and does not re-enter.
            set
            {
                if (mToolRoiIsActive != value)
                {
                    mToolRoiIsActive = value;

                    if(value)
                    {
                        Refresh();
                    }

                    OnPropertyChanged(nameof(ToolRoiIsActive));
                }
            }
        }

        private bool mToolROIDisplayEnabled = true;
        public bool ToolROIDisplayEnabled
        {
            get => mToolROIDisplayEnabled;
            // Assigned before Refresh because Refresh reads it before the ROI step. Turning it on
            // while the archive display is off calls Refresh, which then returns immediately.
            set
            {
                mToolROIDisplayEnabled = value;

                if (value)
                {
                    Refresh();
                }
                else
                {
                    ToolRoiIsActive = false;
                }

                OnPropertyChanged("ToolROIDisplayEnabled");
            }
        }

        /// <summary>
        /// Only Refresh sets it. The left and right export commands use it to choose between drawer
        /// and tambour getters.
        /// </summary>
        private bool mIsDrawerImage;
        /// <summary>
        /// Gets whether the current event image display is drawer images vs tambour images,
        /// which can be used to change the text of the commands, as well as the image title text
        /// </summary>
        public bool IsDrawerImage
        {
            get => mIsDrawerImage;
            private set
            {
                if (value != mIsDrawerImage)
                {
                    mIsDrawerImage = value;
                    OnPropertyChanged(nameof(IsDrawerImage));
                }
            }
        }

        /// <summary>
        /// Set only by the drawer and tambour branches; other events keep the previous titles.
        /// </summary>
        private string mLeftImageTitle = string.Empty;
        public string LeftImageTitle
        {
            get => mLeftImageTitle;
            set
            {
                mLeftImageTitle = value;
                OnPropertyChanged(nameof(LeftImageTitle));
            }
        }

        private string mRightImageTitle = string.Empty;
        public string RightImageTitle
        {
            get => mRightImageTitle;
            set
            {
                mRightImageTitle = value;
                OnPropertyChanged(nameof(RightImageTitle));
            }
        }

        /// <summary>
        /// Empty text means the matching image loaded or has not been attempted.
        /// </summary>
        private string mLeftImageErrorMessage = string.Empty;
        public string LeftImageErrorMessage
        {
            get => mLeftImageErrorMessage;

            set
            {
                mLeftImageErrorMessage = value;
                OnPropertyChanged(nameof(LeftImageErrorMessage));
            }
        }

        private string mRightImageErrorMessage = string.Empty;
        public string RightImageErrorMessage
        {
            get => mRightImageErrorMessage;

            set
            {
                mRightImageErrorMessage = value;
                OnPropertyChanged(nameof(RightImageErrorMessage));
            }
        }

        /// <summary>
        /// Replaced or cleared by Refresh. ExportLeftImageCommand is enabled only while it is
        /// non-null, and the same holds for the right image below.
        /// </summary>
        private ImageSource mLeftImageSource;
        public ImageSource LeftImageSource
        {
            get => mLeftImageSource;
            set
            {
                mLeftImageSource = value;
                OnPropertyChanged(nameof(LeftImageSource));
            }
        }

        private ImageSource mRightImageSource;
        public ImageSource RightImageSource
        {
            get => mRightImageSource;
            set
            {
                mRightImageSource = value;
                OnPropertyChanged(nameof(RightImageSource));
            }
        }

        /// <summary>
        /// Starts as an empty rectangle at the origin and is replaced only when an ROI is fetched
        /// or newly activated.
        /// </summary>
        private Rectangle mToolROI = new Rectangle(0, 0, 0, 0);
        public Rectangle ToolROI
        {
            get => mToolROI;
            set
            {
                mToolROI = value;
                OnPropertyChanged(nameof(ToolROI));
            }
        }

        public ICommand ExportLeftImageCommand { get; }
        public ICommand ExportRightImageCommand { get; }
        public ICommand ExportEventImageCommand { get; }

        private bool ExportLeftImageCommandCanExecute()
        {
            return LeftImageSource != null;
        }

        private bool ExportRightImageCommandCanExecute()
        {
            return RightImageSource != null;
        }

        private bool ExportEventImageCommandCanExecute()
        {
            return EventImageSource != null;
        }

        /// <summary>
        /// Chooses the getter from the current mode; the string only appears in the log line.
        /// </summary>
        private void ExportLeftImageCommandExecute()
        {
            if (IsDrawerImage)
            {
                LaunchExportImageFilePicker(mOpenImageGetter, "Drawer Open");
            }
            else
            {
                LaunchExportImageFilePicker(mTambourBeforeImageGetter, "Tambour Before");
            }
        }

        private void ExportRightImageCommandExecute()
        {
            if (IsDrawerImage)
            {
                LaunchExportImageFilePicker(mCloseImageGetter, "Drawer Closed");
            }
            else
            {
                LaunchExportImageFilePicker(mTambourAfterImageGetter, "Tambour After");
            }
        }

        /// <summary>
        /// Uses whichever event image getter the last Refresh assigned.
        /// </summary>
        private void ExportEventImageCommandExecute()
        {
            LaunchExportImageFilePicker(mActiveEventImageGetter, "Event Image");
        }

        /// <summary>
        /// Opens a save-file picker whose suggested name comes from the getter's transfer request,
        /// and the save runs in the picker's callback. A null path saves nothing. A save exception
        /// is logged and reported through a message overlay instead of propagating.
        /// </summary>
        private void LaunchExportImageFilePicker(AbstractImageGetter imageFileGetter, string imageTypeLogString)
        {
            var filePicker = new FilePickerOverlayVM(GUIStrings.FileSavePrompt, FilePickerTypes.Image, false,
                (path) =>
                {
                    Log.Write($"User selected path {path} image type {imageTypeLogString}");
                    if (path != null)
                    {
                        try
                        {
                            imageFileGetter.SaveToFile(path);
                            Log.Write($"Successfully saved image");
                        }
                        catch (Exception e)
                        {
                            Log.Write(e);
                            new MessageOverlayVM(GUIStrings.FileSaveError, mInfo).Launch();
                        }
                    }

                }, mInfo, imageFileGetter?.FileInfo?.FileName);

            filePicker.Launch();
        }
    }
}
