/*
 * Lets a user install or remove a custom badge scanner format file and reports that choice in the
 * service parameters. Selecting a file goes through a confirmation dialog and a file picker. A
 * background task then checks the file, stamps it with the current UTC time trimmed to whole
 * seconds, pushes it to the service and marks the editor changed. Clearing only drops the stored
 * stamp after its own confirmation. In both paths, when a manual save callback exists, the update
 * is handed to it at once.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.FileManagement;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlGUI.Parameters;
using ToolControlGUI.Shared.FileManagement;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlGUI.Shared;

namespace ToolControlGUI.HardwareInterfaces.RFIDeas
{
    class BadgeFormatUploadVM : AbstractServiceParametersEditorVM
    {
        public string Title => $"{GUIStrings.BadgeScanner}: {GUIStrings.Custom} {GUIStrings.Format}";

        private bool mCustomFormatIsEnabled;
        /// <summary>
        /// Mirrors the Active flag of the service's badge scanner format; only RefreshDisplay sets
        /// it, and every assignment raises a change notification, even an unchanged one.
        /// </summary>
        public bool CustomFormatIsEnabled
        {
            get => mCustomFormatIsEnabled;
            set
            {
                mCustomFormatIsEnabled = value;
                OnPropertyChanged(nameof(CustomFormatIsEnabled));
            }
        }

        /// <summary>
        /// Optional; when null, selecting or clearing a file only sets IsChanged and hands no
        /// update on.
        /// </summary>
        private Action<IGuiUpdaterManager> mManualSaveCallback;

        /// <summary>
        /// Time stamp of the installed format file; null means no custom file, and GetUpdate sends
        /// this value.
        /// </summary>
        private DateTime? mTimeStamp;

        public BadgeFormatUploadVM(IDisplayManagerInfo info, Func<bool> isChangedCallback, Action<IGuiUpdaterManager> manualSaveCallback) :
            base(info, isChangedCallback)
        {
            mManualSaveCallback = manualSaveCallback;

            // Both commands are off while IsChanged is true, so neither can start on top of an
            // unsaved selection or clear, and also whenever CanEditInfo is false.
            SelectFormatFileCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.WebBadgeIdSelectFile)
            {
                CanExecuteDelegate = p => CanEditInfo && !IsChanged,
                ExecuteDelegate = p => OnSelectFormatFileCommandExecute()
            };

            ClearFormatFileCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.WebBadgeIdClearFile)
            {
                CanExecuteDelegate = p => CanEditInfo && !IsChanged,
                ExecuteDelegate = p => OnClearFormatFileCommandExecute()
            };

            RefreshDisplay();
        }

        public ICommand SelectFormatFileCommand { get; }
        public ICommand ClearFormatFileCommand { get; }

        protected override Permissions CanEditPermission => Permissions.DeviceSettings;
        protected override bool DiscardUserEditsOnUpdate => false;

        /// <summary>
        /// Active is always sent as true; after a clear the stamp is null, so the stamp is the only
        /// field that tells an install from a removal.
        /// </summary>
        protected override WcfServiceParameters GetUpdate()
        {
            return new WcfServiceParameters
            {
                BadgeScannerFormat = new WcfBadgeScannerFormat(mTimeStamp, true)
            };
        }

        protected override void RefreshDisplay(WcfServiceParameters serviceParams)
        {
            // A missing BadgeScannerFormat shows the custom format as disabled and drops any
            // stored stamp.
            CustomFormatIsEnabled = serviceParams.BadgeScannerFormat?.Active ?? false;
            mTimeStamp = serviceParams.BadgeScannerFormat?.ConfigFileTimeStamp;
        }

        private void OnClearFormatFileCommandExecute()
        {
            string message = GUIStrings.BadgeScannerCustomFormatWarning + "  " +
                string.Format(GUIStrings.DeleteConfirm, GUIStrings.BadgeInfo);
            new DialogOverlayVM(message, Info, OnClearFormatAreYouSureResponse,
                GUIStrings.Delete, GUIStrings.Cancel).Launch();
        }

        private void OnClearFormatAreYouSureResponse(bool clear)
        {
            if (clear)
            {
                // A null stamp is what GetUpdate reports as no file; no file is deleted here.
                mTimeStamp = null;
                IsChanged = true;

                if (mManualSaveCallback != null)
                {
                    GetUpdate(mManualSaveCallback);
                }
            }
        }

        private void OnSelectFormatFileCommandExecute()
        {
            string message = GUIStrings.BadgeScannerCustomFormatWarning + "  " + GUIStrings.AreYouSure;

            new DialogOverlayVM(message, Info,
            res =>
            {
                if (res)
                {
                    new FilePickerOverlayVM($"{GUIStrings.Select}: {GUIStrings.BadgeScanner} {GUIStrings.Data}",
                        FilePickerTypes.RfIdeasBadgeFormatFile, true, OnFormatFileSelected, Info).Launch();
                }
            },
            GUIStrings.Format, GUIStrings.Cancel).Launch();
        }

        private void OnFormatFileSelected(string fileName)
        {
            // The checks, upload and save run as a background task, so a validation failure below
            // is thrown as a ToolControlException rather than returned.
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.SelectFormatFile, Info, () =>
            {
                // A null or empty file name does nothing.
                if (!string.IsNullOrEmpty(fileName))
                {
                    FileInfo fileInfo = new FileInfo(fileName);

                    // The comparison is exact and case-sensitive, so 'format.hwg+' passes while
                    // 'format.HWG+' is rejected.
                    if (fileInfo.Extension != ".hwg+")
                    {
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.BadgeFormatConfig,
                            ConditionLocations.SelectFormatFile, fileInfo.Name));
                    }

                    // The limit is in bytes: a 500000-byte file is accepted, a 500001-byte file is
                    // refused.
                    if (fileInfo.Length > 500000)
                    {
                        //dont upload very large files
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.FileTooLarge,
                            ConditionLocations.SelectFormatFile, GUIStrings.FileTooLarge));
                    }

                    //Set the time to the second
                    DateTime time = DateTimeTrimmer.TrimToSeconds(DateTime.UtcNow);
                    // The same trimmed time is kept as the stamp and sent as the transfer's
                    // StartTime, so both carry matching values; a reading of 10:15:07.842 becomes
                    // 10:15:07.
                    mTimeStamp = time;

                    BaseFilePusher fileUpdater = new BaseFilePusher(new WcfFileTransferRequest()
                    {
                        DownloadFromService = false,
                        StartTime = time,
                        Type = FileTypes.BadgeScannerConfig
                    },
                    fileName, Info);

                    fileUpdater.Push();
                    // IsChanged is set only after Push returns.
                    IsChanged = true;

                    if (mManualSaveCallback != null)
                    {
                        GetUpdate(mManualSaveCallback);
                    }
                }
            });
        }
    }
}
