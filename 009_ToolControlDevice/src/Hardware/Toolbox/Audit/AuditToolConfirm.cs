/*
 * Walks an audit through a queue of tool regions one at a time, asking the user to confirm each
 * tool. Start fills the queue from GetToolsToConfirm and opens a locator overlay, or calls the
 * callback with null when there is nothing to confirm. Each overlay shows one tool's text and
 * offers Confirm and Exception buttons, and both buttons lead to OnConfirmed. OnConfirmed records
 * an audit log entry, closes the overlay, and then either shows the next queued tool or passes the
 * collected entries to the callback. The event list and the current tool are shared between these
 * steps.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Database;
using Database.Getters;
using GuiShared;
using static GuiShared.Events;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox.Audit
{
    public class AuditToolConfirm
        : AbstractAuditConfirm
    {
        private readonly ObservableCollectionRange<ToolDisplay> mTools;
        /// <summary>
        /// Gathers one audit log entry per handled tool across the whole queue, and is handed to
        /// mCallback after the last tool.
        /// </summary>
        private readonly List<WcfEventLog> mEventLogs = new List<WcfEventLog>();

        /// <summary>
        /// Pairs each tool id with its region, and tools are shown in the order GetToolsToConfirm
        /// returns them.
        /// </summary>
        private Queue<(int toolId, WcfRoi roi)> mRoiQueue;

        /// <summary>
        /// Holds the tool shown in the open overlay, which OnConfirmed reads to build that tool's
        /// log entry.
        /// </summary>
        private ToolDisplay mCurrentTool;

        public AuditToolConfirm(
            IDeviceInfo deviceInfo,
            System.Action<List<WcfEventLog>> returnConfirmedEvents,
            int drawerNum,
            WcfAuditType auditType,
            ObservableCollectionRange<ToolDisplay> tools)
            : base(deviceInfo, returnConfirmedEvents, drawerNum, auditType)
        {
            mTools = tools;
        }

        public override void Start()
        {
            mRoiQueue = new Queue<(int toolId, WcfRoi roi)>(GetToolsToConfirm());

            // An empty queue means nothing needs confirming, so the callback receives null rather
            // than an empty list.
            if (mRoiQueue != null && mRoiQueue.Count > 0)
            {
                ShowLocatorWindow();
            }
            else
            {
                mCallback(null);
            }
        }

        private void ShowLocatorWindow()
        {
            // Kits and Custom audits share one prompt sound, while other tool types play none.
            switch (mAudit.ToolType)
            {
                case AuditToolTypes.Tools:
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>()
                        .Publish(new SoundInfo(SoundFiles.VerifyToolGroup1Leftover));
                    break;
                case AuditToolTypes.ToolGroup2:
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>()
                        .Publish(new SoundInfo(SoundFiles.VerifyToolGroup2Leftover));
                    break;
                case AuditToolTypes.Kits:
                case AuditToolTypes.Custom:
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>()
                        .Publish(new SoundInfo(SoundFiles.VerifyKitLeftover));
                    break;
                default:
                    // No-op for enum types that do not have a sound on the tool locator.
                    break;
            }

            var genericUserFunctions = new List<IGenericUserFunction>();

            // The tool is dequeued before its overlay opens, so OnConfirmed sees only the tools
            // still waiting. With two queued, the first show leaves 1 and leads to the second,
            // which leaves 0 and fires the callback.
            var (toolId, roi) = mRoiQueue.Dequeue();
            var rois = new List<WcfRoi> { roi };
            mCurrentTool = mTools.Where(t => t.Id == toolId).FirstOrDefault();
            // The body holds the tool description and the issued description on separate lines,
            // with a status line added only when the status is non-empty.
            var bodyText = new StringBuilder(mCurrentTool.ToolDescriptionString);
            bodyText.Append(System.Environment.NewLine);
            bodyText.Append(mCurrentTool.IssuedToolDescriptionString);

            if (!string.IsNullOrEmpty(mCurrentTool.StatusDescriptionString))
            {
                bodyText.Append(System.Environment.NewLine);
                bodyText.Append(mCurrentTool.StatusDescriptionString);
            }

            // Confirm and Exception both run OnConfirmed and differ only in the flag recorded in
            // the audit log.
            genericUserFunctions.Add(
                new GenericUserCommandVM(
                    GUIStrings.Confirm,
                    GUIStrings.Confirm,
                    (System.Windows.Media.Brush)Application.Current.FindResource("StdOkayBrush"),
                    new System.Action(
                        () => { OnConfirmed(true); }),
                    mDeviceInfo,
                    ConditionLocations.ToolLocate,
                    handlerTypeOverride: HandlerType.DisplayOverlay_Background));

            genericUserFunctions.Add(
                new GenericUserCommandVM(
                    GUIStrings.Exception,
                    GUIStrings.Exception,
                    (System.Windows.Media.Brush)Application.Current.FindResource("StdAlertBrush"),
                    new System.Action(
                        () => { OnConfirmed(false); }),
                    mDeviceInfo,
                    ConditionLocations.ToolLocate,
                    handlerTypeOverride: HandlerType.DisplayOverlay_Background));

            // Only the current tool's region is passed, so the locator highlights that single
            // tool.
            mToolLocator = new ToolLocatorVM(
                mDeviceInfo,
                rois,
                mDrawer,
                mDeviceInfo.Device.SerialNumber,
                mAudit.CustomText.ToString(),
                true,
                true,
                bodyText.ToString(),
                genericUserFunctions,
                false);

            mToolLocator.Launch();
        }

        public override void OnConfirmed(bool isConfirmed)
        {
            int toolHomeLocationId, issuedToolLocationId;
            int? issuedToolOpaqueLocationId = null;

            // The issued tool may be null, so every later issued-tool argument goes through
            // null-conditional access and becomes null in the log entry.
            var issuedTool =
                mTools.First(x => x.Id == mCurrentTool.Id).IssuedTool;
            // The connection is used only for the two parent-location lookups and is disposed
            // before the log entry is built.
            using (var conn = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                conn.Open();
                var locationGetter = new WcfLocationGetter(conn);
                // Records the parent of the tool's home location, and the issued tool's parent
                // location is looked up only when it has one.
                toolHomeLocationId = locationGetter.GetByChildLocationId(mCurrentTool.HomeLocation.Id).Id;

                if (issuedTool?.Location != null)
                {
                    issuedToolOpaqueLocationId = locationGetter.GetByChildLocationId(issuedTool.Location.Id).Id;
                }
            }

            // Make an auditlog for this tool
            mEventLogs.Add(
                AuditLogBuilder.ToolAudited(
                    isConfirmed,
                    mDeviceInfo.EventInfo,
                        mCurrentTool.Id,
                    mCurrentTool.HomeLocation.Id,
                    toolHomeLocationId,
                    issuedTool?.Employee.Id,
                    issuedTool?.Location?.Id,
                    issuedToolOpaqueLocationId,
                    issuedTool?.LocationGeneric?.Id,
                    issuedTool?.IssuedTool.WorkOrder,
                    mDrawer,
                    mAudit));

            // The overlay is closed and the field cleared before the next tool is shown, so each
            // tool gets a new locator.
            mToolLocator.HardCancel(OverlayFinishTypes.Continue);

            mToolLocator = null;

            // Do we have more ROI's to visit?
            if (mRoiQueue.Count > 0)
            {
                // recursively call locate screen...
                ShowLocatorWindow();
            }
            else
            {
                mCallback(mEventLogs);
            }
        }
    }
}
