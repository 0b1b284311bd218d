/*
 * Tracks one tool's edits for the tool screens and turns them into a single change update for the
 * service. It holds the tool record, the master tool, the home location, the status and
 * maintenance displays, the issued record and extra event logs. Each status and maintenance
 * display calls back into ToolStatusChange or MaintenanceChange, and every quantity change goes
 * through IssuedRefresh; all three end in RefreshIsChanged, which ORs every pending-change source
 * into IsChanged and runs ChangedCallbacks. Issue and return work on AdjustedIssuedQuantity as a
 * working value measured against the stored issued quantity, and WcfUpdate later packages the
 * difference.
 */
using Database.DisplayClasses;
using ToolControlOperations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.DisplayClasses
{
    public class ToolDisplay : AbstractToolDisplay, IScreenObject, I_IdObject, IDisposable, IHotLinkListProvider, ILoggable
    {
        /// <summary>
        /// Supplies the user field titles, status type list and past-due minutes; it is set once in
        /// the constructor.
        /// </summary>
        private readonly ToolDisplayCache mInfoCache;

        /// <summary>
        /// Backing flag for ToolInfoIsChanged; it is set by the property change handler on
        /// ToolInfo.
        /// </summary>
        private bool mToolInfoIsChanged;

        public override string UserDefinedFieldTitle01 => mInfoCache.UserDefinedFieldTitle01;

        public override string UserDefinedFieldTitle02 => mInfoCache.UserDefinedFieldTitle02;

        public override string LocationInfo
        {
            get
            {
                // A non-null base value always wins; the home path is only a fallback when the
                // tool sits away from its home location.
                string locationInfo = base.LocationInfo;
                if ((locationInfo == null) && (ToolInfo.HomeLocationID != ToolInfo.DeviceLocationID))
                {
                    if (!string.IsNullOrEmpty(HomeLocationPath))
                    {
                        // Drops the first path segment, so "A/B/C" shows "B/C", while a path with
                        // no '/' is shown whole.
                        return HomeLocationPath.IndexOf('/') == -1 ? HomeLocationPath : HomeLocationPath.Substring(HomeLocationPath.IndexOf('/') + 1);
                    }
                }
                return locationInfo;
            }
        }

        /// <summary>
        /// Cached until ToolStatusChange resets the field; each active status contributes one line,
        /// and with no active statuses the result is an empty string.
        /// </summary>
        [ExcludeFromMatchTest]
        public override string StatusDescriptionString => mStatusDescriptionString ??= string.Join(Environment.NewLine, ToolStatusesCollection.Where(ts => ts.IsActive).Select(ts => ts.GetStatusDescriptionString()));

        /// <summary>
        /// Compared bitwise with each status type's IssueLockOut in ToolStatusChange.
        /// </summary>
        public StatusTypeSupportedDevices ToolType { get; }
        public string HomeLocationPath { get; }
        /// <summary>
        /// Returns the text before the first '/', or the home location's name when no path was
        /// given.
        /// </summary>
        public string HomeLocationPathRoot => HomeLocationPath?.Split('/')[0] ?? HomeLocation.Name;

        /// <summary>
        /// True only when an earlier issue is still outstanding and the master tool is a returnable consumable.
        /// </summary>
        public bool IsPhantomTool => (IssuedTool?.IssuedTool?.Quantity ?? decimal.Zero) > decimal.Zero && MasterTool.IssueBehavior == IssueBehavior.ReturnableConsumable;

        /// <summary>
        /// Subclasses pass otherIsChanged to add their own pending edits; any single true source
        /// makes IsChanged true, and the callbacks run even when the value did not change.
        /// </summary>
        protected virtual void RefreshIsChanged(bool otherIsChanged = false)
        {
            IsChanged = ToolInfoIsChanged || IssuedToolIsChanged || mToolStatusesSource.Any((s) => s.IsChanged) || mToolMaintenancesSource.Any((m) => m.IsChanged) || (mExtraEventLogs.Count > 0) || mNewPocketId.HasValue || otherIsChanged;
            ExecuteChangedCallbacks();
        }

        /// <summary>
        /// Called after every IsChanged recompute; the string key lets callers keep one entry per
        /// key.
        /// </summary>
        public Dictionary<string, Action<ToolDisplay>> ChangedCallbacks { get; } = new Dictionary<string, Action<ToolDisplay>>();

        /// <summary>
        /// Event logs queued for the next WcfUpdate; any entry here counts as a pending change.
        /// </summary>
        private readonly List<WcfEventLog> mExtraEventLogs = new List<WcfEventLog>();

        /// <summary>
        /// Iterates a copied list, so a callback may add or remove dictionary entries without
        /// breaking the loop.
        /// </summary>
        public void ExecuteChangedCallbacks() => ChangedCallbacks.Values.ToList().ForEach(c => c(this));

        /// <summary>
        /// Lets subclasses stop WcfUpdate from adding a NeedsVerification status while still
        /// masking VerificationInfo.
        /// </summary>
        protected virtual bool CanHaveNeedsVerificationStatus => true;

        /// <summary>
        /// Builds the change packet: changed status entries owned by this tool, the tool record and
        /// issued update only when changed, changed maintenances, queued event logs, the new
        /// pocket, and added or removed assignment IDs.
        /// </summary>
        public virtual WcfToolChangeUpdate WcfUpdate(DateTime logTime, WcfEmployee responsibleEmployee)
        {
            // Entries whose ToolID is another tool's, such as ones made through ActivateStatus
            // with altToolId, are left out.
            List<WcfToolStatusUpdate> statuses = ToolStatusesCollection.Where((s) => s.IsChanged && (s.ToolStatus.ToolID == Id)).Select((s) => s.WcfUpdate).ToList();

            ToolStatusDisplay statusSdisplay = GetToolStatusDisplay(ToolStatuses.NeedsVerification);
            if (VerificationInfo.IsVerificationNeeded())
            {
                // Keeps only NEEDS_ATTENTION and NEEDS_CLEARING and writes the result back, so
                // flags such as PRE_ISSUED or TOOLID_NEEDS_REVERIFICATION are dropped from
                // VerificationInfo here.
                VerificationStatusInfo info = (VerificationStatusInfo)(((int)VerificationInfo) & (int)(VerificationStatusInfo.NEEDS_ATTENTION | VerificationStatusInfo.NEEDS_CLEARING));
                VerificationInfo = info;
                VerificationStatusInfo statusInfo = info;
                if (CanHaveNeedsVerificationStatus)
                {
                    // A new NeedsVerification status is sent when none exists, when its Info
                    // differs from the masked flags, or when it has no employee. Any pending
                    // update of that type is replaced so only one goes out.
                    if ((statusSdisplay == null) || !statusSdisplay.ToolStatus.Info.Equals((int)statusInfo) || (statusSdisplay.ToolStatus.EmployeeID == null))
                    {
                        WcfToolStatus newWcfStatus = new WcfToolStatus(Id, (int)ToolStatuses.NeedsVerification, statusSdisplay?.ToolStatus.DateApplied ?? logTime, (int)statusInfo, responsibleEmployee?.Id);
                        statuses.RemoveAll((ts) => ts.ToolStatus.StatusID == (int)ToolStatuses.NeedsVerification);
                        statuses.Add(new WcfToolStatusUpdate(newWcfStatus, responsibleEmployee?.Id));
                    }
                }
            }
            else if ((statusSdisplay != null) && statusSdisplay.IsActive && statusSdisplay.IsChanged)
            {
                // Verification is no longer needed, so an active NeedsVerification status changed
                // during this edit is cleared instead of sent.
                statusSdisplay.Clear();
            }

            // Compares the base class's current and previous assigned employee; with no difference
            // both assignment arrays are null.
            bool assignmentChange = mCurrentAssignedEmployeeId != mPrevAssignedEmployeeId;
            WcfToolChangeUpdate wcfToolChangeUpdate = new WcfToolChangeUpdate(
                ToolInfo.ID,
                ToolInfoIsChanged ? ToolInfo : null,
                IssuedToolIsChanged ? GetIssuedUpdate(logTime) : null,
                statuses.ToArray(),
                ToolMaintenances.Where(m => m.IsChanged).Select(m => m.ToolMaintenance).ToArray(),
                null,
                mExtraEventLogs.ToArray(),
                null,
                NewPocketId,
                null,
                assignmentChange && mCurrentAssignedEmployeeId.HasValue ? new[] {mCurrentAssignedEmployeeId.Value} : null,
                assignmentChange && mPrevAssignedEmployeeId.HasValue ? new[] { mPrevAssignedEmployeeId.Value } : null);
            // Every status in the packet, including a rebuilt NeedsVerification one, is stamped
            // with logTime before it is returned.
            wcfToolChangeUpdate.ToolStatusChanges.ToList().ForEach(s => s.ToolStatus.DateApplied = logTime);
            return wcfToolChangeUpdate;
        }

        /// <summary>
        /// Order matters below: both observable collections must exist before ToolStatusChange,
        /// IssuedRefresh and MaintenanceChange run at the end, because each of them reads the
        /// statuses, the maintenances or both.
        /// </summary>
        protected ToolDisplay(WcfTool tool, WcfMasterTool masterTool, WcfLocation homeLocation, string homeLocationPath,
            IEnumerable<ToolStatusDisplay> toolStatuses, StatusTypeSupportedDevices toolType, ToolDisplayCache toolDisplayCache, IssuedToolDisplay issuedToolDisplay = null,
            WcfUnit issueUnit = null, IEnumerable<ToolMaintenanceDisplay> toolMaintenances = null, string kitParent = null, WcfPocket pocket = null,
            WcfCompartment compartment = null, List<int> assignedEmployeeIds = null) : base(toolDisplayCache.PrimaryStringFormat, toolDisplayCache.DetailsStringFormat, assignedEmployeeIds)
        {
            mInfoCache = toolDisplayCache;
            ToolInfo = tool;
            // Any property change on the tool record marks it changed from this point on.
            AddPropertyChangeHandler(ToolInfo, () => ToolInfoIsChanged = true);
            MasterTool = masterTool;
            IssueUnit = issueUnit;
            HomeLocation = homeLocation;
            HomeLocationPath = homeLocationPath;
            ToolType = toolType;

            if ((kitParent != null) && (pocket != null))
            {
                // Example: kit parent "K1" with a pocket in drawer 3 reads "K1 / <drawer
                // abbreviation> 3".
                KitParent = $"{kitParent} / {GUIStrings.DrawerAbbrev} {pocket.Drawer}";
            }
            else
            {
                KitParent = kitParent;
            }

            PocketInfo = pocket;
            CompartmentInfo = compartment;

            List<ToolStatusDisplay> toolStatusList = toolStatuses?.ToList() ?? new List<ToolStatusDisplay>(0);
            // Each status reports its own changes back through ToolStatusChange.
            toolStatusList.ForEach((ToolStatusDisplay s) => s.ToolStatusChange = ToolStatusChange);
            // Builds the status collection through the UI-thread helper; the read-only view wraps
            // the same source, so later edits to the source show through it.
            BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mToolStatusesSource = new ObservableCollectionRange<ToolStatusDisplay>(toolStatusList);
                ToolStatusesCollection = new ReadOnlyObservableCollection<ToolStatusDisplay>(mToolStatusesSource);
            });

            // A loaded NEEDS_ATTENTION flag also adds TOOLID_NEEDS_REVERIFICATION, and
            // NEEDS_CLEARING adds TOOLID_NEEDS_RECLEARING. With no NeedsVerification status
            // the value stays null and ends up as the enum's zero value.
            VerificationStatusInfo? verificationInfo = GetToolStatusDisplay(ToolStatuses.NeedsVerification)?.ToolStatus.Info is int info ? (VerificationStatusInfo)info : (VerificationStatusInfo?)null;
            verificationInfo =
                verificationInfo.GetValueOrDefault().HasFlag(VerificationStatusInfo.NEEDS_ATTENTION) ?
                    verificationInfo | VerificationStatusInfo.TOOLID_NEEDS_REVERIFICATION
                    : verificationInfo;
            verificationInfo =
                verificationInfo.GetValueOrDefault().HasFlag(VerificationStatusInfo.NEEDS_CLEARING) ?
                    verificationInfo | VerificationStatusInfo.TOOLID_NEEDS_RECLEARING
                    : verificationInfo;
            // A missing status gives the enum's zero value.
            VerificationInfo = verificationInfo.GetValueOrDefault();

            IssuedTool = issuedToolDisplay;

            // Null input gives an empty list, so mToolMaintenancesSource is never null after
            // construction.
            List<ToolMaintenanceDisplay> toolMaintenancesList = toolMaintenances?.ToList() ?? new List<ToolMaintenanceDisplay>(0);
            toolMaintenancesList.ForEach((ToolMaintenanceDisplay m) => m.MaintenanceChange = MaintenanceChange);
            BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mToolMaintenancesSource = new ObservableCollectionRange<ToolMaintenanceDisplay>(toolMaintenancesList);
                ToolMaintenances = new ReadOnlyObservableCollection<ToolMaintenanceDisplay>(mToolMaintenancesSource);
            });

            // A tool with a parent tool ID counts as part of a kit.
            IsInKit = ToolInfo.ParentToolID != null;
            // These three calls seed the derived flags from the loaded data: status flags, issued
            // flags and availability, then maintenance statuses.
            ToolStatusChange(null);
            IssuedRefresh();
            MaintenanceChange();
        }

        /// <summary>
        /// Detaches the ToolInfo handler and disposes each maintenance display; status displays are
        /// not disposed here.
        /// </summary>
        public void Dispose()
        {
            RemovePropertyChangeHandler(ToolInfo);

            if (mToolMaintenancesSource != null)
            {
                foreach (ToolMaintenanceDisplay maintenance in mToolMaintenancesSource)
                {
                    maintenance.Dispose();
                }
            }
        }

        /// <summary>
        /// True only when this tool has no maintenances, no status outside the lock-with-pocket
        /// kind, the same master tool and home location as tool, no Tag, ColorTag or CustomerID,
        /// and the same serial number, User01 and User02 as tool.
        /// </summary>
        private bool IsNotUnique(ToolDisplay tool)
        {
            if (ToolMaintenances.Count == 0)
            {
                // if there are any status that match ignoring lock with pocket status, don't allow it
                if (!ToolStatusesCollection.Any(ts => !((ToolStatuses)ts.StatusType.Id).IsLockedWithPocket()) && (this.ToolInfo.MasterToolID == tool.ToolInfo.MasterToolID) && (ToolInfo.HomeLocationID == tool.ToolInfo.HomeLocationID) && string.IsNullOrEmpty(ToolInfo.Tag))
                {
                    if (ToolInfo.ColorTag == null && string.IsNullOrEmpty(ToolInfo.CustomerID) && string.Equals(ToolInfo.SerialNumber, tool.ToolInfo.SerialNumber) && string.Equals(ToolInfo.User01, tool.ToolInfo.User01))
                    {
                        return string.Equals(ToolInfo.User02, tool.ToolInfo.User02);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// With two or more tools, returns true when any tool, the first one included, fails
        /// IsNotUnique against the first; a single tool or an empty list gives false.
        /// </summary>
        public static bool SetNeedsUniqueResolution(List<ToolDisplay> tools)
        {
            if (tools.Count > 1)
            {
                ToolDisplay firstTool = tools.First();
                // Example: two tools matching on every checked field give false; give one a serial
                // number the other lacks and the result is true.
                return tools.Any((t) => !t.IsNotUnique(firstTool));
            }
            return false;
        }

        /// <summary>
        /// Any serial number, customer ID, user field or maintenance makes a tool unique; otherwise
        /// it needs a status that is not locked with the pocket, so a tool with no statuses returns
        /// false.
        /// </summary>
        public bool IsUnique()
        {
            if (string.IsNullOrEmpty(ToolInfo.SerialNumber) && string.IsNullOrEmpty(ToolInfo.CustomerID) && string.IsNullOrEmpty(ToolInfo.User01) && string.IsNullOrEmpty(ToolInfo.User02) && (ToolMaintenances.Count <= 0))
            {
                return ToolStatusesCollection.Any(ts => !((ToolStatuses)ts.StatusType.Id).IsLockedWithPocket());
            }
            return true;
        }

        public bool ToolInfoIsChanged
        {
            // A tool record with ID -1 always reports as changed, whatever the flag holds.
            get => mToolInfoIsChanged || ToolInfo.ID == -1;
            // PropertyChanged fires only on a real change, but IsChanged is recomputed on every
            // set.
            set
            {
                if (value != mToolInfoIsChanged)
                {
                    mToolInfoIsChanged = value;

                    OnPropertyChanged("ToolInfoIsChanged");
                }
                RefreshIsChanged();
            }
        }

        public WcfLocation HomeLocation { get; set; }

        /// <summary>
        /// Owned by this tool; SwapStatus also edits another tool's source directly.
        /// </summary>
        protected ObservableCollectionRange<ToolStatusDisplay> mToolStatusesSource;

        /// <summary>
        /// Read-only view over mToolStatusesSource, set once in the constructor.
        /// </summary>
        public override ReadOnlyObservableCollection<ToolStatusDisplay> ToolStatusesCollection { get; protected set; }
        /// <summary>
        /// Receives the message built in IssuedRefresh when statuses are cleared.
        /// </summary>
        public Action<string> MessageDisplayCallback { get; set; }

        /// <summary>
        /// Picked in ToolStatusChange as the first status whose type is a process status, active or
        /// not.
        /// </summary>
        public ToolStatusDisplay ToolProcessStatus { get; set; }

        /// <summary>
        /// A process status counts only while it is active.
        /// </summary>
        public bool IsInProcess => ToolProcessStatus?.IsActive ?? false;

        /// <summary>
        /// True while a process is active, something is being returned, and no answer to the
        /// complete-process prompt has been recorded.
        /// </summary>
        public bool IsCompleteProcessPromptPending => (QuantityToReturn > decimal.Zero) && !IsCompleteProcessPromptResponseReceived && IsInProcess;

        public bool IsCompleteProcessPromptResponseReceived { get; set; }

        /// <summary>
        /// Moves the active status of statusType between this tool and otherTool; each side gets a
        /// copy with the other side's date, info, employee and reason, recorded under its own tool
        /// ID.
        /// </summary>
        public void SwapStatus(ToolDisplay otherTool, ToolStatuses statusType)
        {
            ToolStatusDisplay statusSdisplay = GetToolStatusDisplay(statusType);
            ToolStatusDisplay otherStatusSdisplay = otherTool.GetToolStatusDisplay(statusType);

            bool changed = false;
            bool otherChanged = false;

            ToolStatusDisplay newOtherStatus = null;
            ToolStatusDisplay newStatus = null;

            if (statusSdisplay != null)
            {
                if (statusSdisplay.IsActive)
                {
                    // This tool's active status becomes a copy for otherTool.
                    newOtherStatus = new ToolStatusDisplay(new WcfToolStatus(otherTool.Id, (int)statusType, statusSdisplay.ToolStatus.DateApplied, statusSdisplay.ToolStatus.Info, statusSdisplay.ToolStatus.EmployeeID), statusSdisplay.StatusType, statusSdisplay.Employee, true, statusSdisplay.LogReason);
                    changed = true;
                }
                // If otherTool's status is active, this entry will be replaced by a copy, so it is
                // removed; otherwise it is cleared and kept, so the clear is tracked as a change.
                if (otherStatusSdisplay?.IsActive == true)
                {
                    mToolStatusesSource.Remove(statusSdisplay);
                }
                else if (statusSdisplay.IsActive)
                {
                    statusSdisplay.Clear();
                }
            }
            // Mirrors the block above for otherTool, using newOtherStatus to tell whether this
            // tool had an active status to give.
            if (otherStatusSdisplay != null)
            {
                if (otherStatusSdisplay.IsActive)
                {
                    newStatus = new ToolStatusDisplay(new WcfToolStatus(Id, (int)statusType, otherStatusSdisplay.ToolStatus.DateApplied, otherStatusSdisplay.ToolStatus.Info, otherStatusSdisplay.ToolStatus.EmployeeID), otherStatusSdisplay.StatusType, otherStatusSdisplay.Employee, true, otherStatusSdisplay.LogReason);
                    otherChanged = true;
                }
                if (newOtherStatus != null)
                {
                    otherTool.mToolStatusesSource.Remove(otherStatusSdisplay);
                }
                else if (otherStatusSdisplay.IsActive)
                {
                    otherStatusSdisplay.Clear();
                }
            }
            // Example: this tool active and otherTool active gives both old entries removed and
            // swapped copies added; this tool active and otherTool without the status clears this
            // entry and adds a copy to otherTool.
            if (newStatus != null)
            {
                changed = true;
                mToolStatusesSource.Add(newStatus);
            }
            if (newOtherStatus != null)
            {
                otherChanged = true;
                otherTool.mToolStatusesSource.Add(newOtherStatus);
            }
            // Each tool that gained or cleared a status reruns its own status-derived flags.
            if (changed)
            {
                ToolStatusChange(null);
            }
            if (otherChanged)
            {
                otherTool.ToolStatusChange(null);
            }
        }

        /// <summary>
        /// Activates or creates the status through the collection's extension; altToolId records it
        /// against another tool's ID, which WcfUpdate then skips for this tool.
        /// </summary>
        public ToolStatusDisplay ActivateStatus(ToolStatuses statusType, WcfEmployee emp = null, int? info = null, StatusLogReasons reason = StatusLogReasons.Manual, int? altToolId = null) => mToolStatusesSource.ActivateStatus(statusType, altToolId ?? ToolInfo.ID, mInfoCache.StatusTypes, ToolStatusChange, emp, info, reason);

        /// <summary>
        /// Called with null to recompute, or by a status display after it changed; a status marked
        /// deleted is removed from the source first.
        /// </summary>
        public void ToolStatusChange(ToolStatusDisplay toolStatus)
        {
            if (toolStatus?.IsDeleted == true)
            {
                mToolStatusesSource.Remove(toolStatus);
            }

            // Resets the cached description so the next read rebuilds it.
            mStatusDescriptionString = null;
            OnPropertyChanged("StatusDescriptionString");
            // Works from a snapshot of the source for the Any and FirstOrDefault checks below.
            List<ToolStatusDisplay> statusList = mToolStatusesSource.ToList();
            // The managed-out-of-box state is pushed down to every maintenance and status display
            // so each one shows the same tool-level value.
            IsManagedOutOfBox = statusList.Any((ToolStatusDisplay s) => s.IsManagedOutOfBox);
            foreach (ToolMaintenanceDisplay maintenance in ToolMaintenances)
            {
                maintenance.IsManagedOutOfBox = IsManagedOutOfBox;
            }
            foreach (ToolStatusDisplay status in ToolStatusesCollection)
            {
                status.ToolIsManagedOutOfBox = IsManagedOutOfBox;
            }
            IsStatusAlerted = statusList.Any(s => s.IsStatusAlerted);
            // A status locks out issuing only when its IssueLockOut flags share a bit with this
            // tool's type.
            IsStatusIssueLockout = statusList.Any(s => (s.StatusType.IssueLockOut & ToolType) != 0);
            ToolProcessStatus = statusList.FirstOrDefault(ts => ((ToolStatuses)ts.ToolStatus.StatusID).IsToolProcessStatus());
            // Lets the base class set its process-related flags from the chosen status type, or
            // from null when there is none.
            UpdateProcessStatusFlags(ToolProcessStatus?.StatusType);
            RefreshIsChanged();
            OnPropertyChanged("ToolStatusesCollection");
            OnPropertyChanged("ToolProcessStatus");
        }

        /// <summary>
        /// Looks up the entry for statusType, or null when there is none.
        /// </summary>
        public ToolStatusDisplay GetToolStatusDisplay(ToolStatuses statusType) => ToolStatusesCollection.Get(statusType);

        /// <summary>
        /// Reverts every status whose type is not protected; the list is copied first so the loop
        /// does not read the live collection while Undo runs.
        /// </summary>
        public void UndoStatusChanges()
        {
            foreach (ToolStatusDisplay status in ToolStatusesCollection.Where(ts => !ts.StatusType.Protected).ToList())
            {
                status.Undo();
            }
        }

        /// <summary>
        /// Set inside the UI-thread helper in the constructor.
        /// </summary>
        private ObservableCollectionRange<ToolMaintenanceDisplay> mToolMaintenancesSource;

        public ReadOnlyObservableCollection<ToolMaintenanceDisplay> ToolMaintenances { get; set; }

        /// <summary>
        /// Alerted takes precedence over warned, so the two are never both set. MaintenanceOverdue and
        /// MaintenancePending are kept in step with them and are activated only when no active one exists.
        /// </summary>
        public void MaintenanceChange()
        {
            // Precedence example: one alerted and one warned maintenance give alerted true and
            // warned false.
            IsMaintenanceAlerted = mToolMaintenancesSource.Any((tm) => tm.IsMaintenanceAlerted);
            IsMaintenanceWarned = !IsMaintenanceAlerted && mToolMaintenancesSource.Any((tm) => tm.IsMaintenanceWarned);
            if (IsMaintenanceAlerted)
            {
                if (!ToolStatusesCollection.Any(s => (s.ToolStatus.StatusID == (int)ToolStatuses.MaintenanceOverdue) && s.IsActive))
                {
                    ActivateStatus(ToolStatuses.MaintenanceOverdue);
                }
            }
            else
            {
                // Clears every MaintenanceOverdue entry; the list is copied before Clear so its
                // callbacks can change the collection safely.
                ToolStatusesCollection.Where(s => s.ToolStatus.StatusID == (int)ToolStatuses.MaintenanceOverdue).ToList().ForEach((s) => s.Clear());
            }
            if (IsMaintenanceWarned)
            {
                if (!ToolStatusesCollection.Any(s => (s.ToolStatus.StatusID == (int)ToolStatuses.MaintenancePending) && s.IsActive))
                {
                    ActivateStatus(ToolStatuses.MaintenancePending);
                }
            }
            else
            {
                ToolStatusesCollection.Where(s => s.ToolStatus.StatusID == (int)ToolStatuses.MaintenancePending).ToList().ForEach((s) => s.Clear());
            }
            OnPropertyChanged("ToolMaintenances");
            RefreshIsChanged();
        }

        public Action<SoundFiles, string> SoundCallback { get; set; }

        /// <summary>
        /// Bit flags combined with |= by IssueOne and Return, and masked in WcfUpdate.
        /// </summary>
        public VerificationStatusInfo VerificationInfo { get; set; }

        /// <summary>
        /// beingIssued is true for an issue, false for a return, and null when the issued record is
        /// back to its saved state.
        /// </summary>
        public delegate void IssuedStateChange(ToolDisplay tool, bool? beingIssued, bool silentMode);
        public IssuedStateChange IssuedStateChange_VerificationUpdate { get; set; }
        public Action StatusOverlayRequest { get; set; }

        /// <summary>
        /// Queuing a log counts as a pending change, so IsChanged is recomputed.
        /// </summary>
        private void AddExtraEventLog(WcfEventLog extraLog)
        {
            mExtraEventLogs.Add(extraLog);
            RefreshIsChanged();
        }

        /// <summary>
        /// Returns the queued logs and empties the queue; IsChanged is not recomputed here.
        /// </summary>
        public List<WcfEventLog> GetExtraEventLogs()
        {
            List<WcfEventLog> logs = mExtraEventLogs.ToList();
            mExtraEventLogs.Clear();
            return logs;
        }

        /// <summary>
        /// Picks one of four log kinds from issue or return and success or error; issue logs carry
        /// the master tool's IssueVerify setting and return logs its ReturnVerify setting.
        /// </summary>
        public void AddToolVerificationImageCaptureEventLog(EventLogInfo eventInfo, bool isIssuedEvent, bool isSuccessfulCapture, DateTime timeStamp)
        {
            if (isIssuedEvent)
            {
                if (isSuccessfulCapture)
                {
                    AddExtraEventLog(ToolConfirmationLogBuilder.ToolIssueVerificationImageCaptured(eventInfo, timeStamp, Id, ToolInfo.HomeLocationID, Drawer, MasterTool.IssueVerify));
                }
                else
                {
                    AddExtraEventLog(ToolConfirmationLogBuilder.ToolIssueVerificationImageError(eventInfo, timeStamp, Id, ToolInfo.HomeLocationID, Drawer, MasterTool.IssueVerify, null));
                }
            }
            else
            {
                if (isSuccessfulCapture)
                {
                    AddExtraEventLog(ToolConfirmationLogBuilder.ToolReturnVerificationImageCaptured(eventInfo, timeStamp, Id, ToolInfo.HomeLocationID, Drawer, MasterTool.ReturnVerify));
                }
                else
                {
                    AddExtraEventLog(ToolConfirmationLogBuilder.ToolReturnVerificationImageError(eventInfo, timeStamp, Id, ToolInfo.HomeLocationID, Drawer, MasterTool.ReturnVerify, null));
                }
            }
        }

        public void AddToolIssueVerificationConfirmedEventLog(EventLogInfo eventInfo, int? secondEmployeeId)
        {
            AddExtraEventLog(ToolConfirmationLogBuilder.ToolIssueVerificationConfirmed(eventInfo, null, Id, ToolInfo.HomeLocationID, Drawer, secondEmployeeId, MasterTool.IssueVerify));
        }

        public void AddToolIssueVerificationDeclinedEventLog(EventLogInfo eventInfo)
        {
            AddExtraEventLog(ToolConfirmationLogBuilder.ToolIssueVerificationDeclined(eventInfo, null, Id, ToolInfo.HomeLocationID, Drawer, MasterTool.IssueVerify));
        }

        /// <summary>
        /// Return logs also carry the issued record's work location, generic location and work
        /// order, or null when there is no record.
        /// </summary>
        public void AddToolReturnVerificationConfirmedEventLog(EventLogInfo eventInfo, int? secondEmployeeId, int? workLocationParentId = null)
        {
            AddExtraEventLog(ToolConfirmationLogBuilder.ToolReturnVerificationConfirmed(eventInfo, null, Id, ToolInfo.HomeLocationID, Drawer, IssuedTool?.IssuedTool?.LocationId, IssuedTool?.IssuedTool?.GenericId, IssuedTool?.IssuedTool?.WorkOrder, secondEmployeeId, workLocationParentId, MasterTool.ReturnVerify));
        }

        public void AddToolReturnVerificationDeclinedEventLog(EventLogInfo eventInfo, int? workLocationParentId = null)
        {
            AddExtraEventLog(ToolConfirmationLogBuilder.ToolReturnVerificationDeclined(eventInfo, null, Id, ToolInfo.HomeLocationID, Drawer, IssuedTool?.IssuedTool?.LocationId, IssuedTool?.IssuedTool?.GenericId, IssuedTool?.IssuedTool?.WorkOrder, workLocationParentId, MasterTool.ReturnVerify));
        }

        public bool IsKit { get; protected set; }

        private bool mIsInKit;
        /// <summary>
        /// Set only in the constructor, from the tool record's parent ID.
        /// </summary>
        public bool IsInKit
        {
            get => mIsInKit;
            private set
            {
                mIsInKit = value;
                OnPropertyChanged("IsInKit");
            }
        }

        private string mKitParent;
        public string KitParent
        {
            get => mKitParent;
            private set
            {
                mKitParent = value;
                OnPropertyChanged("KitParent");
            }
        }

        private int? mNewPocketId;

        /// <summary>
        /// Any set, including null, recomputes IsChanged; a non-null value alone counts as a
        /// change.
        /// </summary>
        public int? NewPocketId
        {
            get => mNewPocketId;
            set
            {
                mNewPocketId = value;
                RefreshIsChanged();
            }
        }

        public int Id => ToolInfo.ID;

        public string DisplayName => MasterTool.PartNumber;

        /// <summary>
        /// Falls back to a message with the ID when ToolInfo is null.
        /// </summary>
        public string LogInfo() => ToolInfo?.LogInfo() ?? $"no tool info found: {Id}";

        /// <summary>
        /// Multi-selection gets an empty list; a missing home location is passed as -1.
        /// </summary>
        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            List<HotLinkOption> options = new List<HotLinkOption>();
            if (isSingleSelection)
            {
                options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool, Id, HomeLocation?.Id ?? -1));
                options.Add(new HotLinkOption(HotLinkMenuGroupTypes.Logs, HotLinkObjectTypes.Tool, Id, HomeLocation?.Id ?? -1));
                // Manual log entries are offered only for an issued tool whose record is not
                // deactivated.
                if (IssuedTool != null)
                {
                    if (ToolInfo?.Deactivated == false)
                    {
                        options.Add(new HotLinkOption(HotLinkMenuGroupTypes.LogEventsUserInput, HotLinkObjectTypes.Tool, Id, HomeLocation?.Id ?? -1));
                        options.Add(new HotLinkOption(HotLinkMenuGroupTypes.LogEventsManual, HotLinkObjectTypes.Tool, Id, HomeLocation?.Id ?? -1));
                    }
                }
                if (ToolInfo != null)
                {
                    // The drawer view is offered only for a tool outside a kit.
                    if (ToolInfo.ParentToolID == null)
                    {
                        options.Add(new HotLinkOption(HotLinkMenuGroupTypes.CurrentDrawerView, HotLinkObjectTypes.Tool, Id, HomeLocation?.Id ?? -1));
                    }
                }
                if (HomeLocation != null)
                {
                    options.Add(new LocationHotLinkOption(HotLinkMenuGroupTypes.JumpLink, HomeLocation.Id, HomeLocation.Id));
                }
                // A jump to the device location is added only when it differs from the home
                // location.
                if ((ToolInfo != null) && (HomeLocation?.Id != ToolInfo.DeviceLocationID))
                {
                    options.Add(new LocationHotLinkOption(HotLinkMenuGroupTypes.JumpLink, ToolInfo.DeviceLocationID, ToolInfo.DeviceLocationID));
                }
                // The lifted comparison is false when ParentToolID is null, so the parent jump
                // needs a positive ID.
                if (ToolInfo?.ParentToolID > 0)
                {
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool, ToolInfo.ParentToolID.Value, HomeLocation.Id));
                }
            }
            return options;
        }

        private IssuedToolDisplay mIssuedTool;
        /// <summary>
        /// The private setter raises PropertyChanged; IssuedRefresh clears the field directly
        /// instead.
        /// </summary>
        public IssuedToolDisplay IssuedTool
        {
            get => mIssuedTool;
            private set
            {
                mIssuedTool = value;
                OnPropertyChanged("IssuedTool");
            }
        }

        public bool UseHomeLocationInIssuedDescription { get; set; }

        /// <summary>
        /// Cached until IssuedRefresh resets it; joins the issue text and the process status name
        /// with ", ", giving an empty string when neither applies.
        /// </summary>
        public override string IssuedToolDescriptionString
        {
            get
            {
                if (mIssuedToolDescriptionString == null)
                {
                    List<string> stringList = new List<string>();
                    if (IsIssued && (IssuedTool != null))
                    {
                        // The issued time is stored in UTC and shown in local time.
                        DateTime time = IssuedTool.IssuedTime.ToLocalTime();
                        if (UseHomeLocationInIssuedDescription)
                        {
                            stringList.Add(HomeLocation.DisplayName + " " + time.ToShortDateString() + " " + time.ToShortTimeString());
                        }
                        else
                        {
                            stringList.Add($"{IssuedTool.Employee} {time.ToShortDateString()} {time.ToShortTimeString()}");
                        }
                    }
                    if (ToolProcessStatus != null)
                    {
                        stringList.Add(ToolProcessStatus.StatusType.NameText.ToString());
                    }
                    mIssuedToolDescriptionString = string.Join(", ", stringList);
                }
                return mIssuedToolDescriptionString;
            }
        }

        /// <summary>
        /// Needs an existing issued record; the refresh afterwards rebuilds the flags and the
        /// description.
        /// </summary>
        public void IssuedToolUpdate(WcfEmployee newEmp, DateTime newIssuedTime, WcfLocation newLocation, WcfLocationGeneric newLocationGeneric, string newWorkOrder)
        {
            IssuedTool.Update(newEmp, newIssuedTime, newLocation, newLocationGeneric, newWorkOrder);
            IssuedRefresh();
        }

        /// <summary>
        /// Null until first read; the getter then caches the stored issued quantity, or zero
        /// without a record.
        /// </summary>
        private decimal? mAdjustedIssuedQuantity;

        public decimal AdjustedIssuedQuantity
        {
            get => mAdjustedIssuedQuantity ??= IssuedTool?.IssuedTool.Quantity ?? decimal.Zero;
            set => AdjustedIssuedQuantitySet(value, false);
        }

        /// <summary>
        /// Clamps the requested value, stores it, and raises issue or return notices through
        /// IssuedChange only when the value really changes.
        /// </summary>
        private void AdjustedIssuedQuantitySet(decimal value, bool silentMode)
        {
            decimal newQuantity = Math.Max(decimal.Zero, value);
            // With no issued record nothing can be issued, so the value is forced to zero.
            if (IssuedTool == null)
            {
                newQuantity = decimal.Zero;
            }
            else
            {
                if (IssueUnit == null || !IssueUnit.AllowDecimals)
                {
                    if (((newQuantity % decimal.One) != 0))
                    {
                        // Whole-number units round to the nearest integer, using the default
                        // midpoint rule of Math.Round, so 2.5 becomes 2 and 3.5 becomes 4.
                        newQuantity = (int)Math.Round(newQuantity);
                    }
                }
                if (IssuedTool.IssuedTool.Quantity != decimal.Zero)
                {
                    // An existing issue can only be returned from, so the value is capped at the
                    // stored quantity.
                    newQuantity = Math.Min(IssuedTool.IssuedTool.Quantity, newQuantity);
                }
                else
                {
                    decimal quantityLimit = QuantityAvailable;
                    // A new issue may grow only by what is still available; example: adjusted 1,
                    // available 3, request 6 gives 1 + 3 = 4.
                    if ((quantityLimit < (newQuantity - mAdjustedIssuedQuantity)))
                    {
                        newQuantity = mAdjustedIssuedQuantity.Value + QuantityAvailable;
                    }
                }
            }
            if (newQuantity != mAdjustedIssuedQuantity)
            {
                // isIssuedChanged is true only when the state "differs from the stored quantity"
                // flips; example: stored 2, going 2 to 1 flips it, going 1 to 0 does not.
                bool wasQuantityChanged = mAdjustedIssuedQuantity != (IssuedTool?.IssuedTool.Quantity ?? decimal.Zero);
                bool isQuantityChanged = newQuantity != (IssuedTool?.IssuedTool.Quantity ?? decimal.Zero);
                bool isIssuedChanged = wasQuantityChanged != isQuantityChanged;
                mAdjustedIssuedQuantity = newQuantity;
                OnPropertyChanged("AdjustedIssuedQuantity");
                OnPropertyChanged("QuantityToReturn");
                IssuedChange(isIssuedChanged, silentMode);
            }
        }

        /// <summary>
        /// Goes through the setter, so the clamping and notices above apply.
        /// </summary>
        public void QuantityIssuedUpExecute() => AdjustedIssuedQuantity += 1;

        public bool QuantityIssuedUpCanExecute()
        {
            if (IssuedTool == null)
            {
                return false;
            }
            // Allowed for a new issue with stock left, or to undo a partial return of an existing
            // issue up to its stored quantity.
            return ((QuantityAvailable > decimal.Zero) && (IssuedTool.IssuedTool.Quantity == decimal.Zero)) || (AdjustedIssuedQuantity < IssuedTool.IssuedTool.Quantity);
        }

        public void QuantityIssuedDownExecute() => AdjustedIssuedQuantity -= 1;

        public bool QuantityIssuedDownCanExecute() => AdjustedIssuedQuantity > decimal.Zero;

        /// <summary>
        /// Only the amount above the stored quantity; a return gives zero.
        /// </summary>
        public decimal QuantityToIssue => Math.Max(decimal.Zero, AdjustedIssuedQuantity - (IssuedTool?.IssuedTool.Quantity ?? decimal.Zero));

        /// <summary>
        /// Means different things by case: for a new issue it is a separately held amount, and for
        /// an existing issue it is stored minus adjusted.
        /// </summary>
        public decimal QuantityToReturn
        {
            get
            {
                if (IssuedTool == null)
                {
                    return decimal.Zero;
                }
                else if (IssuedTool.IssuedTool.Quantity == decimal.Zero)
                {
                    // A new issue cannot return more than is now adjusted, and the cap is written
                    // back to the field.
                    if (mQuantityToReturn > AdjustedIssuedQuantity)
                    {
                        mQuantityToReturn = AdjustedIssuedQuantity;
                    }
                    return mQuantityToReturn;
                }
                else
                {
                    // Example: stored 5, adjusted 3 gives 2.
                    return Math.Max(decimal.Zero, IssuedTool.IssuedTool.Quantity - AdjustedIssuedQuantity);
                }
            }
            set
            {
                if (IssuedTool == null)
                {
                    return;
                }
                else if (IssuedTool.IssuedTool.Quantity == decimal.Zero)
                {
                    // For a new issue the value is held in [0, QuantityToIssue].
                    mQuantityToReturn = Math.Max(decimal.Zero, Math.Min(QuantityToIssue, value));
                    OnPropertyChanged("QuantityToReturn");
                }
                else
                {
                    // For an existing issue a return amount becomes an adjusted quantity; example:
                    // stored 5, value 2 gives adjusted 3.
                    AdjustedIssuedQuantity = Math.Max(decimal.Zero, IssuedTool.IssuedTool.Quantity - value);
                }
            }
        }

        /// <summary>
        /// Subtracts the larger of the adjusted and stored quantities; example: quantity 10, stored
        /// 4, adjusted 6 gives 4.
        /// </summary>
        protected virtual decimal CalculateQuantityAvailable() => ToolInfo.Quantity - ((IssuedTool == null) ? decimal.Zero : Math.Max(AdjustedIssuedQuantity, IssuedTool.IssuedTool.Quantity));

        decimal mQuantityToReturn;

        /// <summary>
        /// The pre- or post-verified flag is recorded before the availability check, so it is kept
        /// even when nothing is issued.
        /// </summary>
        public void IssueOne(WcfEmployee emp, EventLogInfo eventLogInfo, bool? preVerifiedIssue = null)
        {
            if (preVerifiedIssue == true)
            {
                VerificationInfo |= VerificationStatusInfo.PRE_ISSUED;
            }
            else if (preVerifiedIssue == false)
            {
                VerificationInfo |= VerificationStatusInfo.POST_ISSUED;
            }

            if (QuantityAvailable == decimal.Zero)
            {
                return;
            }
            // A first issue creates the record for emp, who must be non-null here, with the work
            // location, generic location and work order taken from eventLogInfo.
            if (IssuedTool == null)
            {
                IssuedTool = new IssuedToolDisplay(new WcfIssuedTool()
                {
                    IssuedTime = DateTime.UtcNow,
                    IssueBehavior = MasterTool.IssueBehavior,
                    ToolId = ToolInfo.ID,
                    LoggingToolId = ToolInfo.ID,
                    EmployeeId = emp.Id,
                    LocationId = eventLogInfo?.WorkLocation?.Id,
                    GenericId = eventLogInfo?.LocationGeneric?.Id,
                    WorkOrder = eventLogInfo?.WorkOrder,
                }, emp, eventLogInfo?.WorkLocation, eventLogInfo?.LocationGeneric);
            }
            // Whole units are issued one at a time; decimal units only refresh here and take their
            // amount elsewhere.
            if (!(IssueUnit?.AllowDecimals ?? false) && QuantityIssuedUpCanExecute())
            {
                QuantityIssuedUpExecute();
            }
            else
            {
                IssuedRefresh();
            }
            IssueConditionCheck();
        }

        /// <summary>
        /// Plays the unit-count sound for decimal units unless issued with a parent, then one sound
        /// for each alerted maintenance and each audio-warned status.
        /// </summary>
        private void IssueConditionCheck(bool issuedWithParent = false)
        {
            if (!issuedWithParent)
            {
                if (IssueUnit?.AllowDecimals ?? false)
                {
                    SoundCallback?.Invoke(SoundFiles.ToolDoneUnitCount, null);
                }
            }

            if (IsMaintenanceAlerted)
            {
                foreach (ToolMaintenanceDisplay maintenance in ToolMaintenances.Where(m => m.IsMaintenanceAlerted).ToList())
                {
                    SoundCallback?.Invoke(SoundFiles.ToolMaintenanceRequired, maintenance.MaintenanceType);
                }
            }
            foreach (var status in ToolStatusesCollection.Where(s => s.IsAudioWarned).ToList())
            {
                SoundCallback?.Invoke(SoundFiles.ToolStatusWarning, status.StatusType.NameText.ToString());
            }
        }

        public void IssueWithParentConditionCheck()
        {
            IssueConditionCheck(true);
        }

        /// <summary>
        /// Acts only on a new issue with no stored quantity and only lowers the adjusted value.
        /// </summary>
        public void IssueCancel(decimal newAdjustedIssuedQuantity = 0m)
        {
            if ((IssuedTool?.IssuedTool.Quantity == decimal.Zero) && (newAdjustedIssuedQuantity < AdjustedIssuedQuantity))
            {
                AdjustedIssuedQuantity = newAdjustedIssuedQuantity;
            }
        }

        /// <summary>
        /// Only a new issue can be cancelled; a stored issue counts as preexisting.
        /// </summary>
        public bool CanCancelIssue() => (IssuedTool != null) && IsIssued && !PreexistingIssue;

        public void ReturnAll(bool silentMode)
        {
            if (CanReturn())
            {
                // Passes silentMode through, so verification notices and sounds can be muted.
                AdjustedIssuedQuantitySet(decimal.Zero, silentMode);
            }
        }

        public void Return(bool? preVerifiedReturn = null)
        {
            if (preVerifiedReturn == true)
            {
                VerificationInfo |= VerificationStatusInfo.PRE_RETURNED;
            }
            else if (preVerifiedReturn == false)
            {
                VerificationInfo |= VerificationStatusInfo.POST_RETURNED;
            }

            // Takes one unit back only from an existing issue that still has an adjusted quantity.
            if (CanReturn())
            {
                AdjustedIssuedQuantity -= 1;
            }
        }

        public bool CanReturn() => (IssuedTool != null) && (IssuedTool.IssuedTool.Quantity > decimal.Zero) && (AdjustedIssuedQuantity > decimal.Zero);

        /// <summary>
        /// Plays the parent-checklist sound for a kit member unless silent; subclasses may add more
        /// checks.
        /// </summary>
        protected virtual void ReturnConditionCheck(bool silentMode)
        {
            if (!silentMode)
            {
                if (ToolInfo.ParentToolID != null)
                {
                    SoundCallback?.Invoke(SoundFiles.ParentToolDoneChecklist, null);
                }
            }
        }

        /// <summary>
        /// Goes through the setter, so a stored quantity still caps the value.
        /// </summary>
        public void ReturnCancel(decimal newAdjustedIssuedQuantity = 1m)
        {
            AdjustedIssuedQuantity = newAdjustedIssuedQuantity;
        }

        /// <summary>
        /// False with no issued record, because the lifted comparison with null is false.
        /// </summary>
        public bool CanCancelReturn() => AdjustedIssuedQuantity < IssuedTool?.IssuedTool?.Quantity;

        /// <summary>
        /// True when the quantity, employee, work location, generic location or work order differ
        /// from the record's saved values, or the issued time differs by more than a second.
        /// </summary>
        public bool IssuedToolIsChanged
        {
            get
            {
                if (IssuedTool != null)
                {
                    if (!IssuedToolQuantityIsChanged && (IssuedTool.IssuedTool.EmployeeId == IssuedTool.Employee.Id)
                        && (IssuedTool.IssuedTool.LocationId == IssuedTool.Location?.Id)
                        && ((IssuedTool.IssuedTool.GenericId == IssuedTool.LocationGeneric?.Id)
                        && (IssuedTool.IssuedTool.WorkOrder == IssuedTool.WorkOrder)))
                    {
                        return IsIssuedTimeDifferent();
                    }
                    return true;
                }
                return false;
            }
        }

        public bool IssuedToolQuantityIsChanged => AdjustedIssuedQuantity != (IssuedTool?.IssuedTool?.Quantity ?? decimal.Zero);

        /// <summary>
        /// TicksPerSecond is 10,000,000, so differences of one second or less are ignored.
        /// </summary>
        private bool IsIssuedTimeDifferent() => Math.Abs(IssuedTool.IssuedTool.IssuedTime.Ticks - IssuedTool.IssuedTime.Ticks) > TimeSpan.TicksPerSecond;

        public override bool IsIssuedForEmployee(int? employeeId = null)
        {
            if (IsIssued)
            {
                if (employeeId != null)
                {
                    // With a given employee, only an issue to that employee counts.
                    return IssuedTool.IssuedTool.EmployeeId == employeeId;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        public bool PreexistingIssue => (IssuedTool?.IssuedTool.Quantity ?? decimal.Zero) > decimal.Zero;

        /// <summary>
        /// Notices go out only when the changed state flipped; the refresh runs every time.
        /// </summary>
        public void IssuedChange(bool isIssuedChanged, bool silentMode)
        {
            if (isIssuedChanged)
            {
                if (IssuedToolIsChanged)
                {
                    // Notifies an issue when adjusted exceeds stored and a return when it falls
                    // below, and plays the checklist sound for a tool in process unless silent.
                    if (QuantityToIssue > decimal.Zero)
                    {
                        IssuedStateChange_VerificationUpdate?.Invoke(this, true, silentMode);
                    }
                    if (QuantityToReturn > decimal.Zero)
                    {
                        IssuedStateChange_VerificationUpdate?.Invoke(this, false, silentMode);
                        ReturnConditionCheck(silentMode);
                    }
                    if (!silentMode && IsInProcess)
                    {
                        SoundCallback?.Invoke(SoundFiles.ToolDoneChecklist, null);
                    }
                }
                else
                {
                    // The record is back to its saved values, so listeners get a null state.
                    IssuedStateChange_VerificationUpdate?.Invoke(this, null, silentMode);
                }
            }
            IssuedRefresh();
        }

        /// <summary>
        /// Recomputes availability, issued flags, the cached description and IssuedPastDue. Every
        /// quantity or issued-record change runs through here.
        /// </summary>
        private void IssuedRefresh()
        {
            // Availability goes first, because the checks below and the UI read the refreshed
            // value.
            QuantityAvailable = CalculateQuantityAvailable();
            // A record with nothing stored and nothing adjusted is dropped; the field is written
            // directly, and the PropertyChanged further down reports it.
            if ((IssuedTool?.IssuedTool.Quantity == decimal.Zero) && (AdjustedIssuedQuantity == decimal.Zero))
            {
                mIssuedTool = null;
            }
            if (AdjustedIssuedQuantity == decimal.Zero)
            {
                // Once nothing is adjusted, active statuses that block being set while present and
                // were changed in this edit are cleared, and their names are listed to the user.
                List<ToolStatusDisplay> changedPreventSetStatuses = ToolStatusesCollection.Where((ts) => ts.StatusType.BlockSetPresent && ts.IsActive && ts.IsChanged).ToList();
                if (changedPreventSetStatuses.Count > 0)
                {
                    List<string> blockedState = changedPreventSetStatuses.Select(fs => fs.StatusType.NameText.ToString()).ToList();
                    changedPreventSetStatuses.ForEach(fs => fs.ClearCommand.Execute(null));
                    MessageDisplayCallback?.Invoke($"{GUIStrings.StatusClearedByIssueCancel}\n{DisplayName}\n{string.Join("\n", blockedState.Select(sn => "\t" + sn))}\n({GUIStrings.PreventSetWhenPresent})");
                }
            }
            IsIssued = AdjustedIssuedQuantity > decimal.Zero;
            // Consumable issues count as non-returnable; every other issue behavior is returnable.
            IsIssuedReturnable = IsIssued && (MasterTool.IssueBehavior != IssueBehavior.Consumable);
            IsIssuedNonReturnable = IsIssued && (MasterTool.IssueBehavior == IssueBehavior.Consumable);
            RefreshIsChanged();
            mIssuedToolDescriptionString = null;
            OnPropertyChanged("IssuedToolDescriptionString");
            OnPropertyChanged("IssuedTool");
            // Minutes after issue before IssuedPastDue applies; zero turns the check off and
            // clears any such status.
            var pastDueTime = mInfoCache.IssuedToolsPastDueTimeMinutes;
            var pastDueStatus = GetToolStatusDisplay(ToolStatuses.IssuedPastDue);
            if (pastDueTime != 0)
            {
                var pastDueCutOff = DateTime.UtcNow - TimeSpan.FromMinutes(pastDueTime);
                // The lifted comparison is false with no issued record, so only a real, old enough
                // issue is marked past due.
                if (IsIssued && IssuedTool?.IssuedTime < pastDueCutOff)
                {
                    if (pastDueStatus == null)
                    {
                        ActivateStatus(ToolStatuses.IssuedPastDue, IssuedTool?.Employee);
                    }
                    else
                    {
                        pastDueStatus.Reactivate();
                    }
                    // Returning here keeps the IssuedPastDue status from being cleared below.
                    return;
                }
                // Not issued or not yet due, so any past-due status is cleared.
                pastDueStatus?.Clear();
            }
            else
            {
                pastDueStatus?.Clear();
            }
        }

        /// <summary>
        /// Copies the display's employee, location, generic location and work order onto the issued
        /// record before sending it; with no record there is no issued update.
        /// </summary>
        private WcfIssuedToolUpdate GetIssuedUpdate(DateTime logTime)
        {
            if (IssuedTool == null)
            {
                return null;
            }
            IssuedTool.IssuedTool.EmployeeId = IssuedTool.Employee.Id;
            IssuedTool.IssuedTool.LocationId = IssuedTool.Location?.Id;
            IssuedTool.IssuedTool.GenericId = IssuedTool.LocationGeneric?.Id;
            IssuedTool.IssuedTool.WorkOrder = IssuedTool.WorkOrder;
            // A new issue takes logTime as its issue time; an existing one takes the display's
            // time only when it differs by more than a second.
            if (IssuedTool.IssuedTool.Quantity == decimal.Zero)
            {
                IssuedTool.IssuedTool.IssuedTime = logTime;
            }
            else if (IsIssuedTimeDifferent())
            {
                IssuedTool.IssuedTool.IssuedTime = IssuedTool.IssuedTime;
            }
            // Sends the record with the employee ID plus the amounts to issue and to return,
            // computed as above.
            return new WcfIssuedToolUpdate(IssuedTool.IssuedTool, IssuedTool.Employee.Id, QuantityToIssue, QuantityToReturn);
        }
    }
}
