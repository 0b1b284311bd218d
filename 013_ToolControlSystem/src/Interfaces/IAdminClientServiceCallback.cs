/*
 * Lists the notifications the server pushes to connected admin clients over the duplex channel of
 * IAdminClientService. A client implements this interface and supplies an instance, for example
 * through an InstanceContext given to a DuplexChannelFactory or duplex proxy, so that WCF can
 * dispatch each server call to it.
 */
using System.Collections.Generic;
using System.ServiceModel;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.Interfaces
{
    /// <summary>
    /// No ServiceContract attribute is needed here, because WCF builds the callback contract from
    /// the CallbackContract property on IAdminClientService.
    /// </summary>
    public interface IAdminClientServiceCallback
    {
        #region Database Updates

        /// <summary>
        /// None of the callbacks sets IsOneWay, so each is request-reply: the server's call waits
        /// until the client handler returns, and a CustomFault thrown there travels back to the
        /// server.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnEmployeeUpdated(WcfEmployeeUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnGroupUpdated(WcfGroupUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnNotificationsUpdated(WcfNotificationUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnLocationUpdated(WcfLocationUpdate update);

        /// <summary>
        /// Master and default tool changes arrive as lists, while most of the other notifications
        /// carry one record per call, even where the matching update operation takes a list.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnMasterToolsUpdated(List<WcfMasterToolUpdate> updateList);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnToolUpdated(WcfToolUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnVerificationUpdated(WcfVerificationUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnLocationGenericUpdate(WcfLocationGeneric update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnLocationTemplateUpdated(WcfTemplateUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnStatusTypeUpdated(WcfStatusType update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnUnitUpdated(WcfUnit update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnMaintenanceTypeUpdated(WcfMaintenanceType update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnCertificationUpdated(WcfCertification update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnLocalFileServerUpdated(WcfLocalFileServer update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnShiftUpdated(WcfShift update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnProfileUpdated(WcfProfile update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnProfilesGrantingUpdated(WcfProfilesGrantingUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnParametersUpdated(WcfServiceParameters update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnScheduledReportsUpdated(WcfScheduledReport update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnDeviceUpdated(WcfDeviceUpdate update);

        /// <summary>
        /// Event logs and location tree entries arrive as arrays rather than lists.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnEventLogsUpdated(WcfEventLog[] updateArray);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnLocationContactUpdated(WcfIdRelation update);

        /// <summary>
        /// Carries the same WcfFileTransferRequest type that DeviceFileTransferRequest takes and
        /// returns.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnFileTransferComplete(WcfFileTransferRequest fileInfo);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnReportUpdated(WcfReport update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnDefaultToolsUpdated(List<WcfDefaultTool> updateList);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnDeviceDrawerSyncUpdated(WcfDeviceDrawerSyncInfo update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnLocationTreeUpdated(WcfLocationClosure[] update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnAuditTypeUpdated(WcfAuditTypeUpdate update);

        /// <summary>
        /// Passes only the tool id and device location id, not the WcfToolResponsibilityUpdate
        /// record that was sent with the update.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnToolResponsibilityUpdateComplete(int toolId,int deviceLocationId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnPocketUpdated(WcfPocket update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnCustomizationUpdated(WcfCustomizationUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnUserDefinedFieldUpdated(WcfUserDefinedField update);

        /// <summary>
        /// Takes a list of compartment updates, although the admin contract has no matching
        /// compartment update operation.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnCompartmentUpdated(List<WcfCompartmentUpdate> update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnWorkOrderWhiteListUpdated(WcfWorkOrderWhiteListUpdate update);

        /// <summary>
        /// Carries one automation per call, while AutomationUpdate sends and returns a whole list.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnAutomationUpdated(WcfAutomation automation);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnIssueRuleUpdated(WcfIssueRule update);

        /// <summary>
        /// Carries a single category per call, while CategoryUpdates works on lists.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnCategoryUpdated(WcfCategoryUpdate update);

        #endregion
    }
}
