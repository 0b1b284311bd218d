/*
 * Lets the operator pick a spare tool of the same master tool to replace the tool in a pocket,
 * then writes the swap. Candidates are tools for that master tool at this device location that sit
 * in no pocket and belong to no kit. The constructor re-reads the pocket's tool from the database.
 * Activate refuses the swap with a message for non-durable tools, ids below 100000, or a pending
 * needs-confirm status. Choosing a candidate swaps statuses, pockets and issue state, sends both
 * updates together, and finishes with a success message.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using Database;
using GuiShared.ViewModels;
using ToolControlGUI;
using ToolControlGUI.OpticalToolBox;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class ToolReplacementForPocketVM : AbstractPickToolForPocket<ToolReplacementForPocketVM.ReplacementCandidate>
    {
        #region Public

        public class ReplacementCandidate : NotifyPropertyChangedBase, IPickToolForPocketInfo
        {
            #region Public

            /// <summary>
            /// Rebuilt on every read from the current tool data.
            /// </summary>
            public string DisplayName
            {
                get
                {
                    var displayInfo = new List<string>();

                    if (ToolData.ToolInfo.ColorTag != null)
                    {
                        // The color tag is shown in hexadecimal; for example, 255 shows as FF.
                        displayInfo.Add($"{GUIStrings.ColorIdTag}: {ToolData.ToolInfo.ColorTag:X}");
                    }

                    if (!string.IsNullOrEmpty(ToolData.IssuedToolDescriptionString))
                    {
                        displayInfo.Add(ToolData.IssuedToolDescriptionString);
                    }

                    if (!string.IsNullOrEmpty(ToolData.StatusDescriptionString))
                    {
                        displayInfo.Add(ToolData.StatusDescriptionString);
                    }

                    if (!string.IsNullOrEmpty(ToolData.ToolInfo.CustomerID))
                    {
                        displayInfo.Add($"{GUIStrings.CustomerId}: {ToolData.ToolInfo.CustomerID}");
                    }
                    if (!string.IsNullOrEmpty(ToolData.ToolInfo.SerialNumber))
                    {
                        displayInfo.Add($"{GUIStrings.SerialNumber}: {ToolData.ToolInfo.SerialNumber}");
                    }
                    // A user-defined field is shown only when both its title and its value are
                    // non-empty.
                    if (!string.IsNullOrEmpty(ToolData.UserDefinedFieldTitle01) && !string.IsNullOrEmpty(ToolData.ToolInfo.User01))
                    {
                        displayInfo.Add($"{ToolData.UserDefinedFieldTitle01}: {ToolData.ToolInfo.User01}");
                    }
                    if (!string.IsNullOrEmpty(ToolData.UserDefinedFieldTitle02) && !string.IsNullOrEmpty(ToolData.ToolInfo.User02))
                    {
                        displayInfo.Add($"{ToolData.UserDefinedFieldTitle02}: {ToolData.ToolInfo.User02}");
                    }

                    // Since not all unique input fields get added to display string, make sure there's something there containing the Tool ID.
                    if (displayInfo.Count == 0)
                    {
                        // A tool with no displayable fields shows, for example, "NotUnique"
                        // followed by "ToolID: 42".
                        displayInfo.Add(GUIStrings.NotUnique);
                        displayInfo.Add($"{GUIStrings.ToolID}: {ToolData.Id}");
                    }

                    // Each line becomes its own display line.
                    return string.Join(Environment.NewLine, displayInfo);
                }
            }


            public string UniqueData => DisplayName;

            public string IssuedString => string.Empty;

            public int Id => ToolData.Id;

            public ToolDisplay ToolData { get; }

            public ReplacementCandidate(ToolDisplay tool)
            {
                ToolData = tool;
            }

            #endregion

            #region Private

            private bool mIsSelected = false;
            /// <summary>
            /// Raises a change notification on every set, even when the value is unchanged.
            /// </summary>
            public bool IsSelected
            {
                get { return mIsSelected; }
                set
                {
                    mIsSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }

            #endregion
        }


        /// <summary>
        /// Candidates and the drawer image are fetched while the base arguments are evaluated,
        /// before the constructor body runs.
        /// </summary>
        public ToolReplacementForPocketVM(IDeviceInfo info, ToolDisplay toolInPocket, Action<bool> callback)

            : base(
                GetReplacementCandidates(toolInPocket.MasterTool.Id, info),
                  GetDrawerImage(toolInPocket.PocketInfo.Drawer, info.Device.SerialNumber), 
                  info,
                $@"{GUIStrings.Select}: {GUIStrings.ToolReplacement} ({toolInPocket.MasterTool.PartNumber})",
                GUIStrings.Cancel,
                toolInPocket.PocketInfo.ID,
                  callback)
        {
            using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                conn.Open();
                // Reloaded by primary key so that Activate and ReplaceTool work on the database
                // state, not on the object that was passed in.
                mToolInPocket = new ToolDisplayGetter(conn, mInfo.UserDefinedFieldCache).GetByPrimaryKey(toolInPocket.Id);
            }
        }

        public override void Activate()
        {
            String cancelReason = null;

            // The checks run in order and the first one that fails sets the reason: durability,
            // then id, then needs-confirm.
            if (!mToolInPocket.MasterTool.IssueBehavior.IsDurable())
            {
                cancelReason = $@"{GUIStrings.NotSupported} ({mToolInPocket.MasterTool.IssueBehavior})";
            }
            else if (mToolInPocket.Id < 100000)
            {
                // The boundary is exact: id 99999 cancels with the waiting text, and 100000 passes
                // this check.
                cancelReason = $@"{GUIStrings.Waiting} - {GUIStrings.Synchronization}";
            }
            else if (mToolInPocket.ToolStatusesCollection.Any(s => s.ToolStatus.StatusID == (Int32)ToolStatuses.NeedsConfirm))
            {
                cancelReason = EnumStrings.ToolStatuses_NeedsConfirm;
            }

            if (cancelReason != null)
            {
                Log.Write(Common.Log.Type.Warning, $@"Cancelling - {cancelReason}");
                new MessageOverlayVM($@"{GUIStrings.Failed}: {GUIStrings.ToolReplacement}{Environment.NewLine}{cancelReason}", mInfo).Launch();
                // Finishing without base.Activate means the picker is never shown.
                Finish(false);
            }
            else
            {
                base.Activate();
            }
        }
        #endregion

        #region Private

        private static List<ReplacementCandidate> GetReplacementCandidates(int masterToolId, IDeviceInfo deviceInfo)
        {
            using (DbConnection conn = DalFactory.GetDbConnection(deviceInfo.DbConnectionString))
            {
                conn.Open();
                // Keeps only tools that have no pocket and no kit parent, and wraps each one for
                // display.
                return new ToolDisplayGetter(conn, deviceInfo.UserDefinedFieldCache)
                           .FilterByMasterToolIdAndLocationId(masterToolId, deviceInfo.DeviceLocation.Id)
                           .Where(td => td.PocketInfo == null && td.KitParent == null)
                           .Select(td => new ReplacementCandidate(td))
                           .ToList();
            }
        }

        private static System.Windows.Media.ImageSource GetDrawerImage(int drawerNumber, string serialNumber)
        {
            return new TrainedDrawerImageGetter(drawerNumber, serialNumber, null).ImageSource;
        }

        protected override void SelectItemCommandExecute(ReplacementCandidate selectedChoice)
        {
            // The swap is written before Finish, so the success message follows the update.
            ReplaceTool(selectedChoice.ToolData);
            Finish(true);
        }

        private void ReplaceTool(ToolDisplay replacementTool)
        {
            // After the status swap, the replacement takes the old tool's pocket and the old
            // tool's NewPocketId is set to -1.
            mToolInPocket.SwapStatus(replacementTool, ToolStatuses.WrongTool);
            replacementTool.NewPocketId = mToolInPocket.PocketInfo.ID;
            mToolInPocket.NewPocketId = -1;

            // If the old tool was issued, the replacement ends up issued to the session employee.
            // Otherwise the old tool is issued and an issued replacement is returned; for example,
            // old unissued and replacement issued gives old issued and replacement returned.
            if (mToolInPocket.IsIssued)
            {
                if (!replacementTool.IsIssued)
                {
                    replacementTool.IssueOne(mInfo.SessionEmployee, mInfo.EventInfo, true);
                }
            }
            else
            {
                mToolInPocket.IssueOne(mInfo.SessionEmployee, mInfo.EventInfo, true);
                if (replacementTool.IsIssued)
                {
                    replacementTool.Return(true);
                }
            }

            // Both updates share one timestamp.
            DateTime now = DateTime.UtcNow;

            var wcfUpdates = new List<WcfToolChangeUpdate>
            {
                mToolInPocket.WcfUpdate(now, mInfo.CurrentEmployee),
                replacementTool.WcfUpdate(now, mInfo.CurrentEmployee)
            };

            // Both changes go to one updater together with the old tool's location and the device
            // location.
            ToolChangeUpdaterFactory.ExecuteUpdater(
                mInfo, wcfUpdates, mToolInPocket.ToolInfo.DeviceLocationID, mInfo.DeviceLocation.Id);
        }

        protected override void Finish(bool successfulFinish)
        {
            if (successfulFinish)
            {
                // Only a successful finish shows the success overlay; base.Finish runs in either
                // case.
                new MessageOverlayVM($@"{GUIStrings.ToolReplacement}: {GUIStrings.Success}", mInfo).Launch();
            }

            base.Finish(successfulFinish);
        }

        #endregion

        #region Members

        private readonly ToolDisplay mToolInPocket;



        #endregion
    }
}
