/*
 * Runs a drawer audit confirmation. Start plays a sound chosen by the audit's tool type and loads
 * from the database the drawer's tools that match that type. It then opens a tool locator overlay
 * with Confirm and Exception buttons. Both buttons call OnConfirmed, which passes one
 * drawer-audited event log to the callback, clears the callback so any later call logs nothing,
 * and cancels the overlay. Close lets a caller cancel the overlay without logging anything.
 * mToolLocator is the state that Start, OnConfirmed and Close share.
 */
using Common;
using Database;
using Database.Update;
using GuiShared;
using static GuiShared.Events;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Audit
{
    public abstract class AbstractAuditConfirm : IAuditConfirmation
    {
        protected readonly IDeviceInfo mDeviceInfo;
        
        /// <summary>
        /// Receives the audit's event logs. AuditDrawerConfirm.OnConfirmed sets it to null after
        /// invoking it, so each instance reports at most once.
        /// </summary>
        protected Action<List<WcfEventLog>> mCallback;
        protected readonly int mDrawer;
        

        protected readonly WcfAuditType mAudit;        
        /// <summary>
        /// Non-null only while an overlay opened by Start is showing. OnConfirmed and Close
        /// hard-cancel it and set it back to null.
        /// </summary>
        protected ToolLocatorVM mToolLocator;

        public abstract void Start();
        public abstract void OnConfirmed(bool isConfirmed);

        /// <summary>
        /// In the shown code this only changes the Confirm button label in AuditDrawerConfirm,
        /// appending "(Close Drawer)".
        /// </summary>
        public bool CanAssumeConfirm { get; }

        public AbstractAuditConfirm(IDeviceInfo deviceInfo, Action<List<WcfEventLog>> returnConfirmedEvents,
            int drawerNum, WcfAuditType auditType, bool canAssumeConfirm = false)
        {
            mDeviceInfo = deviceInfo;
            mCallback = returnConfirmedEvents;
            mDrawer = drawerNum;
            mAudit = auditType;
            CanAssumeConfirm = canAssumeConfirm;
        }

        /// <summary>
        /// Opens a new connection on each call, which the using block disposes. Returns (Mapping,
        /// roi) pairs for this drawer, filtered by the audit's tool type. None returns an empty
        /// list after the connection is opened but without querying. Any tool type not listed
        /// throws.
        /// </summary>
        protected List<(int Mapping, WcfRoi roi)> GetToolsToConfirm()
        {
            using (DbConnection conn = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                conn.Open();

                switch (mAudit.ToolType)
                {
                    case AuditToolTypes.None:
                        return new List<(int Mapping, WcfRoi roi)>();

                    case AuditToolTypes.Issued:
                        return new RoiDb(conn, false).GetListIssuedForDrawer(mDrawer);

                    // Maintenanced and Statused take two queries: first the maintenance or status
                    // type ids linked to this audit type id, then the drawer's tools filtered by
                    // those ids.
                    case AuditToolTypes.Maintenanced:

                        // Get the Maintenance Types for this Audit Type
                        List<int> types = new AuditTypeDb(conn, false).GetMaintenanceTypeIdsForAuditTypeId(mAudit.Id);
                        
                        return new RoiDb(conn, false).GetListMaintenancedForDrawer(mDrawer, types.ToArray());
                        
                    case AuditToolTypes.Alerted:
                        return new RoiDb(conn, false).GetListAlertedForDrawer(mDrawer);

                    case AuditToolTypes.Statused:
                        // Get the Status Types for this Audit Type
                        List<int> statustypes = new AuditTypeDb(conn, false).GetStatusTypeIdsForAuditTypeId(mAudit.Id);
                        
                        return new RoiDb(conn, false).GetListStatusedForDrawer(mDrawer, statustypes.ToArray());

                    default:
                        throw new NotImplementedException(string.Format("ToolType {0} not implemented", mAudit.ToolType));
                }
            }
        }

        /// <summary>
        /// Returns true only if an overlay was open and has now been hard-cancelled. No callback is
        /// invoked here, so no audit event is logged.
        /// </summary>
        public bool Close()
        {
            bool needClosing = mToolLocator != null;
           
            if (needClosing)
            {
                mToolLocator?.HardCancel(OverlayFinishTypes.HardCancel);
                mToolLocator = null;
            }
          
            return needClosing;
        }
    }

    public class AuditDrawerConfirm : AbstractAuditConfirm
    {
        public AuditDrawerConfirm(IDeviceInfo deviceInfo, Action<List<WcfEventLog>> returnConfirmedEvents,
            int drawerNum, WcfAuditType auditType, bool canAssumeConfirm) : 
            base(deviceInfo, returnConfirmedEvents, drawerNum, auditType, canAssumeConfirm)
        {
        }

        public override void Start()
        {
            // Stays None for AuditToolTypes.None or any unlisted value, and the sound request is
            // still published with it.
            SoundFiles sound = SoundFiles.None;
            switch (mAudit.ToolType)
            {
                case AuditToolTypes.Issued:
                    sound = SoundFiles.ROI_Audit_Drawer;
                    break;

                case AuditToolTypes.Maintenanced:
                    sound = SoundFiles.Maintenance_Audit_Drawer;
                    break;

                case AuditToolTypes.Statused:
                case AuditToolTypes.Alerted:
                    sound = SoundFiles.Status_Alert_Audit_Drawer;
                    break;

                case AuditToolTypes.None:
                    break;
            }

            mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(sound));
            
            // Only the ROI part of each pair goes to the overlay; the Mapping values are dropped.
            List<WcfRoi> tools = GetToolsToConfirm().Select(x => x.roi).ToList();

            string closeLabel = CanAssumeConfirm
                ? $"{LocalizedText.GUIStrings.Confirm}\n(Close Drawer)"
                : LocalizedText.GUIStrings.Confirm;
                
            // Confirm reports the count as correct through OnConfirmed(true). Exception reports it
            // as incorrect through OnConfirmed(false).
            var UserFunctions = new List<IGenericUserFunction>
            {
                new GenericUserCommandVM(closeLabel, closeLabel, 
                    (Brush)Application.Current.FindResource("StdOkayBrush"), () => OnConfirmed(true), mDeviceInfo,
                    ConditionLocations.Tb_DrawerConfiguration_ConfirmCountCorrect,HandlerType.DisplayOverlay_UI),
                new GenericUserCommandVM(LocalizedText.GUIStrings.Exception, LocalizedText.GUIStrings.Exception, 
                    (Brush)Application.Current.FindResource("StdAlertBrush"), () => OnConfirmed(false), mDeviceInfo,
                    ConditionLocations.Tb_DrawerConfiguration_ExceptionCountIncorrect, HandlerType.DisplayOverlay_UI)
            };

            mToolLocator = new ToolLocatorVM(mDeviceInfo, tools, mDrawer,
                mDeviceInfo.Device.SerialNumber, mAudit.CustomText.ToString(), true, 
                specialFunctions: UserFunctions);
            mToolLocator.Launch();
        }

        public override void OnConfirmed(bool isConfirmed)
        {
            // if callback is not null, then there is some event occuring, and we need to
            // log the resulting drawer audit
            mCallback?.Invoke(new List<WcfEventLog>()
            {
                AuditLogBuilder.DrawerAudited(isConfirmed, mDeviceInfo.EventInfo, mDrawer, mAudit)
            });

            // Cleared so that a second button press, or a later call, cannot log a second drawer
            // audit.
            mCallback = null;


            mToolLocator?.HardCancel(OverlayFinishTypes.HardCancel);
            mToolLocator = null;
        }

    }
}
