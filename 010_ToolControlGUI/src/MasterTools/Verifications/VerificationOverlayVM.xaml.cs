using Common;
using System;
using System.Data.Common;
using System.Windows.Media;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using static GuiShared.Events;
using GuiShared.FileManagement;
using GuiShared.ViewModels;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.Verifications;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.Verifications
{
    /// <summary>
    /// Overlay to accept or decline a tool/verification or log in a user for a tool
    /// </summary>
    public class VerificationOverlayVM : AbstractToolDisplayAcceptancePromptVM
    {
        /// <summary>
        /// Id of the verification to present to the user
        /// </summary>
        private readonly int mVerificationID;

        /// <summary>
        /// Either flag, both or neither may be set; each set flag gets its own confirmed or
        /// declined event log entry and image capture entry.
        /// </summary>
        private readonly bool mIsIssueVerification;
        private readonly bool mIsReturnVerification;
        /// <summary>
        /// Set only when a second, different badge with multi-user permission accepts the
        /// verification; stays null for single-badge and bypass accepts.
        /// </summary>
        private int? mSecondEmployeeId;

        /// <summary>
        /// Once set, later scans are treated as the secondary badge rather than the current user's
        /// badge.
        /// </summary>
        private bool mPrimaryBadgeReceived;
        /// <summary>
        /// Read from the primary employee's permission at the crib location; when true, pressing
        /// Accept completes without a second badge.
        /// </summary>
        private bool mSecondaryBadgeBypassEnabled;

        /// <summary>
        /// Additional information to present to the user above the Accept button
        /// </summary>
        public override string UserInstructions => Verification.CustomText.ToString();

        /// <summary>
        /// The verification/custom image to present to the user
        /// </summary>
        public WcfVerification Verification { get; private set; }

        protected override ImageSource GetImage()
        {
            return new VerificationImageGetter(Verification, Info, null).ImageSource;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="info">Display manager info</param>
        /// <param name="toolDisplay">Tool this relates to</param>
        /// <param name="isIssueVerification">True if this is a verification for an issue</param>
        /// <param name="isReturnVerification">True if this is a verification for a return</param>
        /// <param name="verificationID">The default verification image to use</param>
        public VerificationOverlayVM(IDisplayManagerInfo info, ToolDisplay toolDisplay, int verificationID, bool isIssueVerification, bool isReturnVerification, Action<ToolControlSystem.Enums.OverlayFinishTypes> postVerificationCallback = null, Action statusExecute = null, string declineTextOverride = null, int inactivityTimeoutSecs = 0)
            : base(info, toolDisplay, postVerificationCallback, statusExecute, GUIStrings.VerifyPrompt, declineTextOverride, inactivityTimeoutSecs: inactivityTimeoutSecs)
        {
            mVerificationID = verificationID;
            mIsIssueVerification = isIssueVerification;
            mIsReturnVerification = isReturnVerification;

            using (DbConnection dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();
                // Loaded once at construction, so edits to the verification made while the overlay
                // is open are not seen.
                this.Verification = new WcfVerificationGetter(dbConnection).GetByPrimaryKey(mVerificationID);
            }
        }

        /// <summary>
        /// Activate this display
        /// </summary>
        public override void Activate()
        {
            // Capture is enabled only when the option flag is set, the tool id is at least 100000
            // and the GUI type supports capture; all three must hold.
            if (Verification.Options.HasFlag(VerificationOptions.ImageCapture) &&
                ToolDisplay.Id >= 100000 &&
                Info.GuiType.SupportsVerificationImageCapture())
            {
                this.EnableImageCapture();
            }

            // GUI types that never show dual user verify fall back to single-badge acceptance in
            // the scan handler, so the prompt text is skipped for them too.
            if (Verification.DualUserVerify && !Info.GuiType.NeverShowDualUserVerify())
            {
                AdditionalInfo = GUIStrings.DualUserVerify;
            }

            Log.Write($"Prompting for verification of tool id {ToolDisplay.Id}/{ToolDisplay.DisplayName} {(mIsIssueVerification ? "issue/" : string.Empty)}{(mIsReturnVerification ? "return/" : string.Empty)}{(Verification.DualUserVerify ? (Info.GuiType.NeverShowDualUserVerify() ? "dual verify (disabled)/" : "dual verify (enabled)/") : string.Empty)}{(Verification.ImageCapture ? (ImageCaptureIsActive ? "Image capture (active)/" : "Image capture (disabled)/") : string.Empty)}");

            // Capture is enabled and the log line written before the base activation, so the log
            // reflects the capture state the user will see.
            base.Activate();

            //Play an audio prompt if applicable
            this.Verification.PlayAudioPrompt(this.Info);
        }

        /// <summary>
        /// Stores the second employee before finishing so the confirmed event log entries can
        /// record it.
        /// </summary>
        private void Finish(OverlayFinishTypes finishType, int? secondEmployeeId = null)
        {
            FinishType = finishType;
            mSecondEmployeeId = secondEmployeeId;
            this.OnFinished();
        }

        protected override void OnFinished()
        {
            Log.Write($"Verification result: {FinishType}");

            // Image handling runs only on Accept; a declined verification never saves or uploads a
            // photo.
            if (ImageCaptureIsActive && FinishType == OverlayFinishTypes.Accept)
            {
                DateTime now = DateTime.UtcNow;

                // Without a frozen frame there is nothing to save, but the capture event log entry
                // is still written below.
                if (ImageCaptureFrozen)
                {
                    string deviceSerial;

                    using (DbConnection dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
                    {
                        dbConnection.Open();
                        deviceSerial = new WcfDeviceGetter(dbConnection).GetByInventoryLocationId(Info.EventInfo.DeviceLocationId)?.SerialNumber?.ToString();
                    }

                    // If we couldn't find the crib seat serial number, don't send the image
                    if (deviceSerial != null)
                    {
                        // The last argument is true for every GUI type except HTML, which pushes
                        // the saved file itself in the block below.
                        WcfFileTransferRequest savedImageInfo = VerificationImageCaptureSaver.SaveImage(LiveImage, this.ToolDisplay.Id, Verification.Id, Info, now, deviceSerial, 75, null, Info.GuiType != GuiTypes.Html);

                        // If we're in the HTML GUI, we need to push the image to the HTML server (the crib seat does this itself)
                        if (Info.GuiType == GuiTypes.Html)
                        {
                            bool? result = PleaseWaitVM.PleaseWaitSynchronous($"{GUIStrings.Uploading}: {GUIStrings.VerificationImage}", Info, () =>
                            {
                                return ExceptionHelper.ExceptionDisplayHandler<bool?>(ConditionLocations.ToolVerificationOverlayVMImageCapture, Info, () =>
                                {
                                    BaseFilePusher basePusher = new BaseFilePusher(savedImageInfo, new FileTypesLocator(savedImageInfo).FullPath, Info);
                                    basePusher.Push();

                                    return true;
                                },
                                () =>
                                {
                                    new MessageOverlayVM(GUIStrings.CribSeatImageVerificationUploadFailureMessage, Info).Launch();
                                });
                            });

                            // If we didn't successfully send the image, return early instead of declining, so the user can try again
                            if (!(result ?? false))
                            {
                                // Returning here skips the event logs and base.OnFinished, so the
                                // overlay stays open and the user can accept again.
                                return;
                            }
                        }
                    }
                }

                // If this is an issue verification, add an image capture success or failure entry to the event log
                if (mIsIssueVerification)
                {
                    // The success flag is the inverse of ImageCaptureError, so a failed capture is
                    // still logged as an attempt.
                    ToolDisplay.AddToolVerificationImageCaptureEventLog(Info.EventInfo, true, !ImageCaptureError, now);
                }

                // If this is a return verification, add an image capture success or failure entry to the event log
                if (mIsReturnVerification)
                {
                    ToolDisplay.AddToolVerificationImageCaptureEventLog(Info.EventInfo, false, !ImageCaptureError, now);
                }
            }

            // Confirmed entries carry the second employee id, which is null unless a secondary
            // badge accepted.
            if (mIsReturnVerification)
            {
                if (FinishType == OverlayFinishTypes.Accept)
                {
                    ToolDisplay.AddToolReturnVerificationConfirmedEventLog(Info.EventInfo, this.mSecondEmployeeId);
                }
                else
                {
                    ToolDisplay.AddToolReturnVerificationDeclinedEventLog(Info.EventInfo);
                }
            }

            if (mIsIssueVerification)
            {
                if (FinishType == OverlayFinishTypes.Accept)
                {
                    ToolDisplay.AddToolIssueVerificationConfirmedEventLog(Info.EventInfo, this.mSecondEmployeeId);
                }
                else
                {
                    ToolDisplay.AddToolIssueVerificationDeclinedEventLog(Info.EventInfo);
                }
            }

            base.OnFinished();
        }

        /// <summary>
        /// With bypass enabled the base accept path is skipped, so no second badge is asked for.
        /// </summary>
        protected override void AcceptCommandExecute()
        {
            // If we don't need to get a secondary badge, and we haven't, treat that as if the secondary badge was received
            if (mSecondaryBadgeBypassEnabled)
            {
                Finish(OverlayFinishTypes.Accept);
            }
            else
            {
                base.AcceptCommandExecute();
            }
        }

        protected override ConditionLocations ConditionLocation_OnUserScanReceived => ConditionLocations.ToolVerificationOverlayVMUserScan;

        protected override void UserScanHandler(DbConnection dbConnection, WcfEmployee employee)
        {
            // While a photo is still pending, scans are ignored so a badge cannot accept before
            // the image is frozen or has failed.
            if (ImageCaptureIsActive && !ImageCaptureFrozen && !ImageCaptureError)
            {
                Log.Write($"Got badge scan waiting for image capture, ignoring");
                return;
            }

            if (!mPrimaryBadgeReceived)
            {
                // Right now the only badge that may be scanned is the current user's badge
                if (Info.CurrentEmployee?.Id == employee.Id)
                {
                    // If we're not doing dual user verify, or we're not capable of showing dual-user verify, one received badge is sufficient,
                    // unless the image capture failed
                    if ((!ImageCaptureError || !ImageCaptureIsActive) &&
                        (!Verification.DualUserVerify || Info.GuiType.NeverShowDualUserVerify()))
                    {
                        Finish(OverlayFinishTypes.Accept);
                        return;
                    }

                    // From here on the next valid scan must come from another authorised employee,
                    // or the user must use the bypass.
                    mPrimaryBadgeReceived = true;

                    LocationTreeDb db = new Database.Update.LocationTreeDb(dbConnection);
                    // The bypass permission is checked against the device's location, not the
                    // tool's.
                    mSecondaryBadgeBypassEnabled = db.PermissionCheck(employee.Id, Info.EventInfo.DeviceLocationId, Permissions.CanVerifyWithoutSecondBadge);

                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ToolManagementBadge));

                    Instructions = mSecondaryBadgeBypassEnabled ? GUIStrings.BypassBadgePrompt : EnumStrings.SoundFiles_ScanSecondBadge;
                    Log.Write($"Primary badge scan received, waiting for secondary. Bypass {(mSecondaryBadgeBypassEnabled ? "enabled" : "disabled")}");
                    return;
                }

                // Badges from anyone other than the logged-in employee are ignored until the
                // primary scan arrives.
                Log.Write($"Ignoring non-primary badge scan {employee.DisplayName}");
            }
            else
            {
                // If we receive a second badge, it must not be the same one and it must authorize this type of transaction
                if (Info.CurrentEmployee?.Id != employee.Id &&
                    new LocationTreeDb(dbConnection).PermissionCheck(employee.Id, Info.EventInfo.DeviceLocationId, Permissions.CanVerifyMultiUser))
                {
                    Finish(OverlayFinishTypes.Accept, employee.Id);
                }
                else
                {
                    Log.Write($"Ignoring invalid second employee badge scan {employee.DisplayName}");
                }
            }
        }
    }
}
