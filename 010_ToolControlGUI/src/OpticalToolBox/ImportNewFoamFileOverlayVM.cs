/*
 * Runs the foam-file import overlay as a chain of callbacks. Activate opens a file picker, and
 * OnFoamFilesSelected checks the chosen drawer files and parses them into preview images for a
 * confirm overlay. On confirmation, OnUserConfirmResponse pushes each file to the service
 * computer, subscribes to transfer updates and asks for each file to be sent to the device.
 * OnFileTransferComplete then crosses off drawer numbers until none remain, which enables Finish.
 * mSelectedPaths and mDrawerNumbers are parallel lists matched by index, and OnFinished drops the
 * event subscription.
 */
using Common;
using GuiShared;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Media;
using ToolControlGUI.OpticalToolBox.FoamFiles;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Shared.FileManagement;
using ToolControlGUI.Tools.Importer;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.OpticalToolBox
{
    public class ImportNewFoamFileOverlayVM : AbstractStandardDeviceOverlayVM
    {
        /// <summary>
        /// Setting this appends rather than replaces: each assignment adds a line starting with "
        /// -- " and raises a change, so the view shows the whole history.
        /// </summary>
        public string ProgressLog
        {
            get => mProgressLog.ToString();
            private set { mProgressLog.AppendLine(" -- " + value); OnPropertyChanged(nameof(ProgressLog)); }
        }
        private readonly StringBuilder mProgressLog = new StringBuilder();

        private readonly string mSerialNumber;
        private readonly WcfLocation mDeviceLocation;

        private bool mComplete = false;
        private List<string> mSelectedPaths;
        private List<int> mDrawerNumbers;
        /// <summary>
        /// Holds the drawer numbers still waiting for a completed transfer. Entries are removed as
        /// updates arrive, and an empty list means the import is done.
        /// </summary>
        private List<int> mCompletedDrawerNumbers;

        public ImportNewFoamFileOverlayVM(IDisplayManagerInfo info, string serialNumber, WcfLocation deviceLocation) : base(GUIStrings.Importing + ": " + GUIStrings.FoamFile, info)
        {
            mSerialNumber = serialNumber;
            mDeviceLocation = deviceLocation;
        }


        #region Permissions
        /// <summary>
        /// Shows the import overlay only when the importer's required permissions pass the check.
        /// Otherwise it shows an error overlay in its place.
        /// </summary>
        public void CheckPermissionsAndLaunch(IReadOnlyList<bool> permissions)
        {
            List<Permissions> requiredPermissions = ToolImporter.GetAllImporterSpecificRequiredPermissions();

            if (PermissionHelpers.CheckPermissions(requiredPermissions, permissions))
            {
                Launch();
            }
            else
            {
                new ErrorMessageOverlayVM(PermissionHelpers.GetInvalidPermissionsConditionInfo(requiredPermissions, ConditionLocations.ImportNewFoamFileOverlayVM), Info).Launch();
            }
        }
        #endregion Permissions

        #region Events
        public override void Activate()
        {
            ProgressLog = $"{GUIStrings.Import}: {GUIStrings.FoamFile}: {GUIStrings.Start}";
            // The picker's result comes back through the error-handler wrapper to
            // OnFoamFilesSelected, which carries the rest of the flow.
            new FilePickerOverlayVM($"{GUIStrings.Select}: {GUIStrings.FoamFile}", FilePickerTypes.FoamFile, Info.ErrorHandlerFactory.Get<string[]>(OnFoamFilesSelected, ConditionLocations.ImportNewFoamFileOverlayVM), Info).Launch();

            base.Activate();
        }

        private void OnFoamFilesSelected(string[] filePaths)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OnFoamFilesSelected, Info, () =>
            {
                // A null or empty selection is treated as the user cancelling, and the overlay
                // closes.
                if (filePaths != null && filePaths.Length > 0)
                {
                    // At most 14 files are allowed, because drawers are numbered 1 to 14 and each
                    // file must map to a different drawer.
                    if (filePaths.Length > 14)
                    {
                        Log.Write(Log.Type.Warning, $"User selected too many file paths (Max: {14})");
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.ComponentNull, ConditionLocations.ImportNewFoamFileOverlayVM, $"{GUIStrings.ExceedsMaxLength}: {filePaths.Length} > {14}"));
                    }

                    var normalizedPaths = filePaths.Select(dfp => System.IO.Path.GetFullPath(dfp)).ToList();

                    Log.Write($"User selected ({filePaths.Length}) foam file paths: {string.Join("\n", filePaths)}");
                    mDrawerNumbers = new List<int>();
                    mSelectedPaths = new List<string>();

                    foreach (var path in normalizedPaths)
                    {
                        // The name is lower-cased before matching, so "Drawer3.TXT" is checked as
                        // "drawer3.txt".
                        string fileName = System.IO.Path.GetFileName(path).ToLowerInvariant();

                        // Validate file name format: drawer##.txt
                        var fileNameRegex = new Regex("drawer\\d{1,2}.txt");
                        if (!fileNameRegex.IsMatch(fileName))
                        {
                            Log.Write($"Invalid foam file name: {path}");
                            throw new ToolControlException(new ConditionInfo(ConditionCodes.ComponentNull, ConditionLocations.ImportNewFoamFileOverlayVM, path));
                        }

                        // Parse drawer number from file name (between 1 and 14 inclusive)
                        int drawerNumber;
                        // Every digit in the file name is joined and parsed, so "drawer07.txt"
                        // gives "07", which is 7. A failed parse leaves 0, and both 0 and numbers
                        // such as 15 from "drawer15.txt" are rejected below.
                        int.TryParse(Regex.Replace(fileName, @"[^0-9]", ""), out drawerNumber);
                        if (drawerNumber <= 0 || drawerNumber > 14)
                        {
                            Log.Write(Log.Type.Warning, $"Invalid foam file drawer number: {drawerNumber}");
                            throw new ToolControlException(new ConditionInfo(ConditionCodes.ComponentNull, ConditionLocations.ImportNewFoamFileOverlayVM, $"{GUIStrings.Drawer}: {drawerNumber}"));
                        }

                        mDrawerNumbers.Add(drawerNumber);
                        // Paths are added in the same order as the drawer numbers, so index j of
                        // both lists refers to the same file.
                        mSelectedPaths.Add(System.IO.Path.GetFullPath(path));
                    }

                    // Safety check for duplicate drawer numbers (when we're 99% sure we can't have duplicate file names)
                    if (mDrawerNumbers.Distinct().Count() != mDrawerNumbers.Count)
                    {
                        Log.Write(Log.Type.Warning, $"Duplicate drawer numbers detected: {string.Join(",", mDrawerNumbers)}");
                        throw new ToolControlValidationException(ConditionLocations.ImportNewFoamFileOverlayVM, new List<ValidationError>
                        {
                            new ValidationError(-1, ValidationErrorTypes.Duplicate, FieldTypes.String, string.Join(",", mDrawerNumbers))
                        });
                    }

                    var images = new List<(int Drawer, ImageSource Image, FoamFileInfo FileInfo)>();
                    // r moves through mDrawerNumbers in step with mSelectedPaths, so each image is
                    // paired with its own drawer.
                    int r = 0;
                    foreach (var path in mSelectedPaths)
                    {
                        var parsed = FoamFileParser.ParseFoamFile(path);

                        // Any foam item with a non-null Condition stops the whole import before
                        // any file has been sent.
                        var errors = parsed.FoamItems.Where(fi => fi.Condition != null).ToList();
                        if (errors.Count > 0)
                        {
                            Log.Write($"Foam file parsing error count: {errors.Count}");
                            Log.Write(string.Join(Environment.NewLine, errors.Select(er => $"{er.LogInfo()}\n\t{er.Condition.DisplayString()}")));
                            throw new ToolControlException(new ConditionInfo(ConditionCodes.ComponentNull, ConditionLocations.ForEachPath, path));
                        }

                        images.Add((mDrawerNumbers[r++], parsed.GetImageSource(), parsed.HeaderInfo));
                    }

                    // The confirm overlay shows the previews and reports the user's choice to
                    // OnUserConfirmResponse.
                    new FoamFileConfirmVM(mDeviceLocation, images, Info, OnUserConfirmResponse).Launch();
                }
                else
                {
                    Log.Write("User cancelled foam file selection.");
                    CancelCommandExecute();
                }
            }, this.CancelCommandExecute);
        }

        private void OnUserConfirmResponse(bool confirmed)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OnUserConfirmResponse, Info, () =>
            {
                Log.Write($"User response: {confirmed}");
                if (confirmed)
                {
                    int numImages = mDrawerNumbers.Count;

                    // This is a separate copy, used as the pending set, so removing finished
                    // drawers doesn't change mDrawerNumbers, which the loops below still index.
                    mCompletedDrawerNumbers = Enumerable.ToList(mDrawerNumbers);

                    // Step 1: Copy files to service computer
                    for (int j = 0; j < numImages; j++)
                    {
                        ProgressLog = $"{GUIStrings.FoamFile} ({(j + 1)}/{numImages}) --> {GUIStrings.ServiceComputer}";
                        var pusher = new FoamFilePusher(mSelectedPaths[j], mDrawerNumbers[j], mSerialNumber, Info);
                        // The files are pushed to the service computer first, because the device
                        // requests below set DownloadFromService.
                        pusher.Push();
                    }

                    // Step 2: Subscribe to transfer completion events
                    Info.EventManager.GetEvent<GuiShared.Events.FileTransferRequestUpdateEvent>().Subscribe(OnFileTransferComplete, true);

                    // Step 3: Request foam files to be copied to device
                    for (int i = 0; i < numImages; i++)
                    {
                        // The update subscription is made before any request is sent, so a
                        // transfer that completes quickly still reaches OnFileTransferComplete.
                        ProgressLog = $"{GUIStrings.FoamFile} ({(i + 1)}/{numImages}) --> {GUIStrings.Device}";

                        var request = new WcfFileTransferRequest()
                        {
                            Type = FileTypes.FoamFile,
                            TypeIndex = mDrawerNumbers[i],
                            SerialNumber = mSerialNumber,
                            DownloadFromService = true
                        };

                        // TypeIndex carries the drawer number, and that is the value
                        // OnFileTransferComplete matches when it crosses off pending drawers.
                        new GuiShared.GuiUpdaters.FileTransferGuiRequester(request, mDeviceLocation.Id).Execute(Info);
                    }
                }
                else
                {
                    CancelCommandExecute();
                }
            }, CancelCommandExecute);
        }

        /// <summary>
        /// Takes a batch of transfer updates. It keeps only foam-file downloads from the service
        /// for this serial number and removes their drawer numbers from the pending list. For
        /// example, with pending {3, 5}, an update for 3 leaves {5}, and a later update for 5
        /// empties the list. Removing a number that isn't pending, or was already removed, does
        /// nothing.
        /// </summary>
        private void OnFileTransferComplete(WcfFileTransferRequest[] fileRequests)
        {
            // Don't need to check for updates if already complete
            if (!mComplete)
            {
                // Remove completed requests from queue
                var completed = fileRequests.Where(fr => fr.Type == FileTypes.FoamFile && fr.SerialNumber == mSerialNumber && fr.DownloadFromService).Select(fr => fr.TypeIndex).ToList();

                Log.Write($"Completed {string.Join(",", completed)}");
                foreach (int c in completed)
                {
                    mCompletedDrawerNumbers.Remove(c);
                }

                // Once the list is empty, the import is marked complete and command states are
                // refreshed, so Finish turns on and Cancel turns off.
                if (mCompletedDrawerNumbers.Count == 0)
                {
                    Log.Write("Complete");
                    ProgressLog = GUIStrings.Finished;
                    mComplete = true;
                    ThreadHelper.RefreshCommandCanExecute();
                }
            }
        }

        protected override bool FinishCommandCanExecute()
        {
            // Finish is available only after every drawer has reported, and Cancel only before
            // that, so exactly one of the two is enabled at any time.
            return mComplete;
        }

        protected override bool CancelCommandCanExecute()
        {
            return !mComplete;
        }

        protected override void OnFinished()
        {
            // The handler is removed only here, so updates are still handled until the user
            // finishes.
            Info.EventManager.GetEvent<GuiShared.Events.FileTransferRequestUpdateEvent>().Unsubscribe(OnFileTransferComplete);
            base.OnFinished();
        }

        #endregion Events
    }
}
