/*
 * Keeps the per-pocket state used while checking which tools sit in a toolbox: the pocket's
 * trained signature, the latest detection result, the assigned tool, and flags for issue, wrong
 * tool, confirmation and verification. It also builds the text shown for the tool from the issued
 * description, up to three trimmed lines of identifying and maintenance data, and a status line.
 * SwapPockets exchanges the tools of two pockets and clears their wrong-tool and needs-confirm
 * statuses. Id comes from the signature's cache, so it is only valid once the signature has been
 * deserialized with a pocket ID.
 */
using System;
using Common;
using GuiShared.Device.Hardware;
using GuiShared.ViewModels;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlGUI.Tools.Pockets;
using System.Linq;
using ToolControlDevice.Hardware.CameraBoard;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class ToolDetectData: NotifyPropertyChangedBase, IPickToolForPocketInfo, IScreenObject, I_IdObject
    {
        public enum WrongToolCause
        {
            Detect,
            MissingTag,
            WrongTag
        }

        public PocketSignature PocketData;
        
        public PocketSignatureConstants PocketSignatureConstants;

        public PocketStateDetection.PocketDetectionData DetectionResult;

        public bool Issued;

        public bool Wrong;

        public WrongToolCause WrongCause;

        /// <summary>
        /// Starts true, while every other flag starts false.
        /// </summary>
        public bool Confirmed = true;

        public bool NotConfirmedReturnForOtherUser;

        public bool MultipleOptionsNotSelected;

        public bool ManuallyConfirmed;

        public bool ClearNeedsConfirmIfIssued;

        public bool OtherUserToolReConfirm;
        
        public bool IsPallet;

        public bool RequiresVerifyToReturn;

        public bool ReturnVerified;

        public bool RequiresVerifyToIssue;

        public bool IssueVerified;

        /// <summary>
        /// Defaults to -1, the same no-value marker that Id falls back to.
        /// </summary>
        public int PalletParentId = -1;

        private bool mIsSelected;

        public ToolDisplay ToolData { get; set; }
        /// <summary>
        /// Joins up to three parts with newlines: the issued description, then the UniqueData block
        /// if it is non-empty, then the status description if it is non-empty. It throws when
        /// ToolData is null.
        /// </summary>
        public string DisplayName
        {
            get
            {
                var sb = new System.Text.StringBuilder();
                sb.Append(ToolData.IssuedToolDescriptionString);

                string uniqueData = this.UniqueData;
                if (!string.IsNullOrEmpty(uniqueData))
                {
                    sb.Append(Environment.NewLine);
                    sb.Append(uniqueData);
                }

                if (!string.IsNullOrEmpty(ToolData.StatusDescriptionString))
                {
                    sb.Append(Environment.NewLine);
                    sb.Append(ToolData.StatusDescriptionString);
                }

                return sb.ToString();
            }
        }
        public string UniqueData
        {
            get
            {
                const int maxLength = 56; // 28 char screen at 2 lines per tool
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                bool hasSerial = !string.IsNullOrEmpty(ToolData.ToolInfo.SerialNumber);
                bool hasCustId = !string.IsNullOrEmpty(ToolData.ToolInfo.CustomerID);

                if (hasSerial || hasCustId)
                {
                    // The customer ID comes first and is followed by a space, then the serial. For
                    // example, customer A7 and serial 123 give the two abbreviations with their
                    // values on one line, cut to 56 characters.
                    AppendTrimmedLine(
                        (hasCustId ? GUIStrings.CustomerIdAbbreviation + ": " + ToolData.ToolInfo.CustomerID + " " : string.Empty) +
                        (hasSerial ? GUIStrings.SerialNumberAbbreviation + ": " + ToolData.ToolInfo.SerialNumber : string.Empty));
                }

                // A user field counts only when both its value and its title are set; for the
                // second field only the value is printed, not its title.
                bool hasUserDef1 = !string.IsNullOrEmpty(ToolData.ToolInfo.User01) && !string.IsNullOrEmpty(ToolData.UserDefinedFieldTitle01);
                bool hasUserDef2 = !string.IsNullOrEmpty(ToolData.ToolInfo.User02) && !string.IsNullOrEmpty(ToolData.UserDefinedFieldTitle02);

                if (hasUserDef1 || hasUserDef2)
                {
                    // The newline is added even when the first line was empty, so the block starts
                    // with a blank line when there is no serial or customer ID.
                    sb.Append(Environment.NewLine);
                    AppendTrimmedLine(
                        (hasUserDef1 ? ToolData.UserDefinedFieldTitle01 + ": " + ToolData.ToolInfo.User01 + " " : string.Empty) +
                        (hasUserDef2 ? (ToolData.ToolInfo.User02 ?? "") : string.Empty));
                }

                if (ToolData.ToolMaintenances.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    // Each maintenance becomes its due date in the current culture's short date
                    // pattern, followed by its type in parentheses; a null due date formats as
                    // empty.
                    AppendTrimmedLine(string.Join(", ", ToolData.ToolMaintenances.Select(tm => string.Format("{0:d} ({1})", tm.ToolMaintenance.DueDate?.Date, tm.MaintenanceType))));
                }

                // This local function captures sb and maxLength, and it cuts longer lines at 56
                // characters without adding any marker.
                void AppendTrimmedLine(string line)
                {
                    sb.Append(line.Length > maxLength ? line.Substring(0, maxLength) : line);
                }

                return sb.ToString();
            }
        }

        public string IssuedString => "🔧 " + ToolData.IssuedToolDescriptionString;

        public bool IsSelected
        {
            get => mIsSelected;
            set
            {
                mIsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Falls back to -1 when there is no signature or no cache.
        /// </summary>
        public int Id => PocketData?.Cache?.PocketID ?? -1;
        
        /// <summary>
        /// Only ToolData moves, while PocketData stays with each object, so each tool gets its new
        /// pocket's ID as NewPocketId. The log runs after the swap, so each pocket ID is printed
        /// beside the tool it now holds.
        /// </summary>
        public void SwapPockets(ToolDetectData otherPocket)
        {
            var tempTool = otherPocket.ToolData;
            otherPocket.ToolData = ToolData;
            ToolData = tempTool;
            ToolData.NewPocketId = PocketData.Cache.PocketID;
            otherPocket.ToolData.NewPocketId = otherPocket.PocketData.Cache.PocketID;
            ToolData.SwapStatus(otherPocket.ToolData, ToolStatuses.WrongTool); // Clear wrong out on both
            ToolData.SwapStatus(otherPocket.ToolData, ToolStatuses.NeedsConfirm); // Clear NeedsConfirm on both

            Log.Write($"Swapping pockets (pId/tId): {otherPocket.Id}/{otherPocket.ToolData.Id} <=> {Id}/{ToolData.Id} {ToolData.MasterTool.PartNumber}");
        }
    }
}
