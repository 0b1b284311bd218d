/*
 * View model for an overlay that shows a trained drawer image with regions to highlight and an
 * optional list of special functions. It can toggle to a silhouette view rendered from the
 * drawer's foam file. The constructor fixes everything except the silhouette, which
 * ToggleDisplayModeCommandExecute builds on first use and then caches. Closing runs OnFinished and
 * then the optional cancel callback, and EnableCommands decides whether Cancel or Touch offers
 * that close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using ToolControlGUI.OpticalToolBox;
using ToolControlGUI.OpticalToolBox.FoamFiles;
using ToolControlGUI.Shared;
using Database.Getters;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public class ToolLocatorVM : AbstractOverlayVM
    {
        public string MessageDetails { get; }
        public string UserMessage { get; }

        public bool EnableCommands { get; }

        public int DrawerNumber { get; }

        public ObservableCollectionRange<WcfRoi> RoiCollection { get; private set; }

        public bool ShowSpecialFunctions { get; }
        public ObservableCollectionRange<IGenericUserFunction> SpecialFunctions { get; private set; }

        public System.Windows.Media.ImageSource DrawerImageSource { get; }

        public System.Windows.Media.ImageSource SilhouetteImageSource { get; private set; }

        public ICommand CancelCommand { get; }
        public ICommand TouchCommand { get; }

        public ICommand ToggleDisplayModeCommand { get; }

        private readonly Action mCancelCallback;
        private readonly string mDeviceSerialNumber;
        private readonly List<WcfRoi> mRoiList;

        public ToolLocatorVM(IDisplayManagerInfo info, IEnumerable<WcfRoi> rois, int drawerNumber, string serialNumber, string userMessage,
                                bool enableCommands, bool isLowResScreen = true, string messageDetails = null, List<IGenericUserFunction> specialFunctions = null, 
                                bool enableServiceCallForImage = false, Action cancelCallback = null) : base(info, 0)
        {
            mDeviceSerialNumber = serialNumber;
            // Materialised once; the silhouette toggle later looks up the pockets of these ROIs.
            mRoiList = rois.ToList();

            DrawerNumber = drawerNumber;
            // The image getter receives info only when enableServiceCallForImage is true;
            // otherwise it receives null.
            DrawerImageSource = new TrainedDrawerImageGetter(DrawerNumber, serialNumber, enableServiceCallForImage ? info : null).ImageSource;

            mCancelCallback = cancelCallback;

            UserMessage = userMessage;
            MessageDetails = messageDetails;

            // On low-resolution screens each ROI is enlarged in place before it is displayed.
            if (isLowResScreen)
                foreach (var roi in mRoiList)
                    roi.ExpandForVisibilityDevice();

            // rois is enumerated a second time here, so the argument must support being enumerated
            // more than once.
            var roiList = rois.ToList();
            // The collections are created on the UI thread, and the next line reads
            // SpecialFunctions, so it relies on this call having completed.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                RoiCollection = new ObservableCollectionRange<WcfRoi>(roiList);
                SpecialFunctions = new ObservableCollectionRange<IGenericUserFunction>(specialFunctions ?? new List<IGenericUserFunction>(0));  //avoid item count 0 problems in the gui
            });
            // An empty special-function list hides the special-functions area.
            ShowSpecialFunctions = SpecialFunctions.Count > 0;

            // Cancel is enabled only while EnableCommands is true and Touch only while it is
            // false, so exactly one close path is usable; both end in CancelCommandExecute.
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ALWAYS, handlerTypeOverride: HandlerType.DisplayOverlay, writeToLog: true)
            {
                CanExecuteDelegate = (x) => EnableCommands,
                ExecuteDelegate = (x) => CancelCommandExecute()
            };
            TouchCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ALWAYS | ConditionLocations.RESTRICTED_MODE, handlerTypeOverride: HandlerType.DisplayOverlay, writeToLog: true)
            {
                CanExecuteDelegate = (x) => !EnableCommands,            // SPECIAL!, this is used as a close button only
                ExecuteDelegate = (x) => CancelCommandExecute()
            };
            // The silhouette toggle is offered only if the trained drawer file existed when the
            // view model was built; CanExecute does not check the file again.
            ToggleDisplayModeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ALWAYS | ConditionLocations.UNPROTECTED_ONLY, handlerTypeOverride: HandlerType.DisplayOverlay, writeToLog: true)
            {
                CanExecuteDelegate = (x) => SupportsAltDisplay,
                ExecuteDelegate = (x) => ToggleDisplayModeCommandExecute()
            };
            // This is set after the commands are built, but their delegates read the property only
            // when they are queried, so they see this value.
            EnableCommands = enableCommands;
            // This is the same path that ToggleDisplayModeCommandExecute parses for the
            // silhouette.
            var file = new FileTypesLocator(new WcfFileTransferRequest { Type = FileTypes.TrainedDrawerImage, TypeIndex = DrawerNumber, SerialNumber = mDeviceSerialNumber }).FullPath;
            SupportsAltDisplay = File.Exists(file);
        }

        protected void CancelCommandExecute()
        {
            OnFinished();
            mCancelCallback?.Invoke();
        }

        public bool SupportsAltDisplay { get; }
        public bool ShowSilhouetteImage { get; private set; } = false;

        private void ToggleDisplayModeCommandExecute()
        {
            // The silhouette is built only once, and later toggles just flip the flag. If the file
            // is missing at this point, nothing is cached and the next toggle tries again.
            if (SilhouetteImageSource == null)
            {
                var file = new FileTypesLocator(new WcfFileTransferRequest { Type = FileTypes.TrainedDrawerImage, TypeIndex = DrawerNumber, SerialNumber = mDeviceSerialNumber }).FullPath;
                if (File.Exists(file))
                {
                    var parsedFile = FoamFileParser.ParseFoamFile(file);
                    // Paints the foam black, the backing dark grey and every silhouette the same
                    // grey, and the matched items below are then overridden with yellow.
                    parsedFile.FoamColor = System.Drawing.Color.Black;
                    parsedFile.BackingColor = System.Drawing.Color.FromArgb(80, 80, 80);
                    parsedFile.SilhouetteColor = System.Drawing.Color.Gray;
                    parsedFile.PaintAllToolsSame = true;
                    var popColor = System.Drawing.Color.Yellow.ToArgb();

                    if (mRoiList != null)
                    {
                        using (var conn = Database.DalFactory.GetDbConnection(Info.DbConnectionString))
                        {
                            conn.Open();
                            var pocketGetter = new WcfPocketGetter(conn);
                            foreach (var roi in mRoiList)
                            {
                                // Each ROI maps through its pocket to a foam-file item number;
                                // ROIs with no pocket or no number are skipped.
                                var fileNumber = pocketGetter.GetByRoiId(roi.ID)?.FoamFileSNumber; // get the save number as the roi's location, so these can be ordered the same as the originial drawer image
                                if (fileNumber != null)
                                {
                                    // Only the first foam item with that number is highlighted.
                                    var item = parsedFile.FoamItems.FirstOrDefault(fi => fi.SNumber == fileNumber.Value);
                                    if (item != null)
                                        item.ArbgPaintOverride = popColor;
                                }
                            }
                        }
                    }

                    // The setter is private and raises no notification, so the change is announced
                    // here by hand.
                    SilhouetteImageSource = parsedFile.GetImageSource();
                    OnPropertyChanged(nameof(SilhouetteImageSource));
                }
            }

            // The flag flips on every call, so successive toggles alternate between the drawer
            // image and the silhouette.
            ShowSilhouetteImage = !ShowSilhouetteImage;
            OnPropertyChanged(nameof(ShowSilhouetteImage));
        }
    }
}
