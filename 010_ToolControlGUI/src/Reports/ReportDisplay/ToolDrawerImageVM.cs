/*
 * Shows the trained drawer image for the tool selected in a report, with the tool's region of
 * interest marked, and lets the user export that image. OnSelectedEventDisplayChanged stores the
 * tool id and Refresh looks up the tool's pocket and device, loads the drawer image through a
 * single TrainedDrawerImageGetter and asks the service for the ROI rectangle. If the image is
 * hidden, no tool is selected, or the pocket or device is missing, the view model falls back to a
 * "not available" state. Export saves whatever the getter loaded last.
 */
using System;
using System.Data.Common;
using System.Drawing;
using System.Windows.Input;
using System.Windows.Media;
using Common;
using Database.Getters;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.OpticalToolBox;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Reports.ReportDisplay
{
    public class ToolDrawerImageVM : NotifyPropertyChangedBase
    {
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// The selected tool id and the drawer, ROI id and device serial found for it by the last
        /// Refresh; the drawer and serial feed the export file name.
        /// </summary>
        private int? mSelectedToolId;
        private int? mDrawer;
        private int? mRoiId;
        private string mDeviceSerialNumber;

        /// <summary>
        /// Kept for the view model's lifetime; Refresh points it at a drawer and device through
        /// RefreshIfRequired and export saves from it.
        /// </summary>
        private readonly TrainedDrawerImageGetter mImageGetter;

        private bool mShowImage;
        private bool mImageActive;
        private string mNoImageMessage;
        private ImageSource mDrawerImageSource;
        /// <summary>
        /// A zero-sized rectangle stands for no ROI.
        /// </summary>
        private Rectangle mToolROI = new Rectangle(0, 0, 0, 0);
        private bool mToolRoiIsActive;
        /// <summary>
        /// User switch for the ROI overlay, on by default; the overlay shows only while this and
        /// ImageActive are both true.
        /// </summary>
        private bool mToolROIDisplayEnabled = true;

        private string mToolHighliteDetailsString = string.Empty;

        public ToolDrawerImageVM(IDisplayManagerInfo info)
        {
            mInfo = info;
            mImageGetter = new TrainedDrawerImageGetter(-1, string.Empty, mInfo);
            // Export is possible only while an image is loaded, since every fallback path sets
            // DrawerImageSource to null.
            ExportImageCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolDrawerImageVM_ExportImageCommand)
            {
                CanExecuteDelegate = (x) => DrawerImageSource != null,
                ExecuteDelegate = (x) => ExportImageCommandExecute()
            };
        }

        public ICommand ExportImageCommand { get; }

        private void ExportImageCommandExecute()
        {
            // Suggested file name built from the device serial, the localized image label and the
            // drawer number.
            var format = $"{mDeviceSerialNumber} {GUIStrings.TrainedDrawerImage} {mDrawer}";
            new FilePickerOverlayVM(GUIStrings.FileSavePrompt, FilePickerTypes.Image, false, (x) => OnImagePathSelected(x), mInfo, format).Launch();
        }

        /// <summary>
        /// A null path saves nothing; a failed save is logged and reported in a message overlay
        /// instead of being thrown.
        /// </summary>
        private void OnImagePathSelected(string path)
        {
            Log.Write($"User selected path {path} for trained drawer image");

            if (path != null)
            {
                try
                {
                    mImageGetter.SaveToFile(path);
                    Log.Write("Successfully saved image");
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    new MessageOverlayVM(GUIStrings.FileSaveError, mInfo).Launch();
                }
            }
        }

        public string ShowImageText { get; } = $"{GUIStrings.Show}: {GUIStrings.TrainedDrawerImage}";
        public string HideImageText { get; } = $"{GUIStrings.Hide}: {GUIStrings.TrainedDrawerImage}";

        public void OnSelectedEventDisplayChanged(int? selectedToolId)
        {
            mSelectedToolId = selectedToolId;
            Refresh();
        }

        /// <summary>
        /// Opens its own connection for each call. The success path sets the image, ROI, message
        /// and highlight text and returns early; every other path falls through to the reset at the
        /// end, for example ShowImage false with a tool selected still clears the image.
        /// </summary>
        private void Refresh()
        {
            if (ShowImage && mSelectedToolId != null)
            {
                using (var conn = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    var t = new ToolDisplayGetter(conn, mInfo.UserDefinedFieldCache).GetByPrimaryKey(mSelectedToolId.Value);
                    if (t != null && t.PocketInfo != null)
                    {
                        mDrawer = t.PocketInfo.Drawer;
                        mRoiId = t.PocketInfo.ROIID;
                        // The device is found through the inventory location stored on the tool
                        // record.
                        var wcfDevice = new WcfDeviceGetter(conn).GetByInventoryLocationId(t.ToolInfo.DeviceLocationID);
                        if (wcfDevice != null)
                        {
                            mDeviceSerialNumber = wcfDevice.SerialNumber;
                            mImageGetter.RefreshIfRequired(mDrawer.Value, wcfDevice.SerialNumber);
                            DrawerImageSource = mImageGetter.ImageSource;
                            // The ROI is queried only when a service interface exists, and the
                            // call goes through TryServiceOp_Exception.
                            if (mInfo.ServiceInterface != null)
                            {
                                mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.GetRoiInfo, () =>
                                    {
                                        var roi = mInfo.ServiceInterface.GetRoiInfo(mRoiId.Value);
                                        if (roi != null)
                                        {
                                            ToolROI = new Rectangle(roi.X, roi.Y, roi.Width, roi.Height);
                                            // The outline is shown only if the user has the ROI
                                            // overlay enabled.
                                            ToolRoiIsActive = ToolROIDisplayEnabled;
                                        }
                                        else
                                        {
                                            ToolRoiIsActive = false;
                                        }
                                    });
                            }

                            ImageActive = true;
                            NoImageMessage = string.Empty;
                            ToolHighliteDetailsString = $"{GUIStrings.Highlight}: {t.GetFlattenedPrimaryAndDetailedString()}";
                            return;
                        }
                    }
                }
            }

            mDrawer = null;
            mRoiId = null;
            DrawerImageSource = null;
            ImageActive = false;
            NoImageMessage = GUIStrings.NotAvailable;
            ToolRoiIsActive = false;
            // The rectangle is replaced only when it is not already empty, which avoids a needless
            // change notification.
            if (ToolROI.Width != 0)
            {
                ToolROI = new Rectangle(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Toggling refreshes at once, so hiding clears the image and showing loads it for the
        /// stored tool.
        /// </summary>
        public bool ShowImage
        {
            get => mShowImage;
            set
            {
                if (mShowImage != value)
                {
                    mShowImage = value;
                    OnPropertyChanged("ShowImage");
                    Refresh();
                }
            }
        }

        public bool ImageActive
        {
            get => mImageActive;
            set
            {
                if (mImageActive != value)
                {
                    mImageActive = value;
                    OnPropertyChanged("ImageActive");
                }
            }
        }

        public string NoImageMessage
        {
            get => mNoImageMessage;
            set
            {
                if (mNoImageMessage != value)
                {
                    mNoImageMessage = value;
                    OnPropertyChanged("NoImageMessage");
                }
            }
        }

        /// <summary>
        /// Notifies on every set, even with an equal value.
        /// </summary>
        public ImageSource DrawerImageSource
        {
            get => mDrawerImageSource;
            set
            {
                mDrawerImageSource = value;
                OnPropertyChanged("DrawerImageSource");
            }
        }

        public Rectangle ToolROI
        {
            get => mToolROI;
            set
            {
                mToolROI = value;
                OnPropertyChanged("ToolROI");
            }
        }

        public bool ToolRoiIsActive
        {
            get => mToolRoiIsActive;
            set
            {
                if (mToolRoiIsActive != value)
                {
                    mToolRoiIsActive = value;
                    OnPropertyChanged("ToolRoiIsActive");
                }
            }
        }

        /// <summary>
        /// The overlay becomes active only when the switch and ImageActive are both true; for
        /// example, turning the switch on while no image is loaded leaves ToolRoiIsActive false.
        /// </summary>
        public bool ToolROIDisplayEnabled
        {
            get => mToolROIDisplayEnabled;
            set
            {
                mToolROIDisplayEnabled = value;
                ToolRoiIsActive = mToolROIDisplayEnabled & ImageActive;
                OnPropertyChanged("ToolROIDisplayEnabled");
            }
        }

        public string ToolHighliteDetailsString
        {
            get => mToolHighliteDetailsString;
            set
            {
                mToolHighliteDetailsString = value;
                OnPropertyChanged("ToolHighliteDetailsString");
            }
        }
    }
}
