/*
 * Defines the duplex WCF contract that admin clients call. It covers connecting, logging in,
 * reading session, tool and attachment data, and driving seat attendant sessions. The Database
 * Updates region sends changes for each kind of record, while the server pushes its own change
 * notifications through IAdminClientServiceCallback. No SessionMode, IsInitiating or IsTerminating
 * settings are declared, so the contract itself imposes no order on calls; any order the server
 * needs is enforced outside this interface.
 */
using System.Collections.Generic;
using System.ServiceModel;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.Interfaces
{
    /// <summary>
    /// The contract inherits every operation of IDropOffDeviceService, and a client must supply an
    /// IAdminClientServiceCallback implementation because the server pushes change notifications
    /// over that duplex channel. Being an ICommunicationObject, as every channel made for it is,
    /// lets callers close the channel and watch it close or fault.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IAdminClientServiceCallback))]
    public interface IAdminClientService:IDropOffDeviceService, ICommunicationObject
    {
        /// <summary>
        /// Every operation declares CustomFault, so a failure the server reports with that type
        /// reaches the client as a FaultException&lt;CustomFault&gt; that can be caught by type,
        /// rather than as an untyped fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfAdminConnectionInfo AdminConnect(string id, string softwareVersion);

        /// <summary>
        /// Takes no arguments, so whatever it returns depends only on the server side and the
        /// current channel.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfServiceInfo GetServiceInfo();

        /// <summary>
        /// The current password and the new one travel together in one request message, so their
        /// protection depends on the security settings of the binding in use.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        AuthenticationResult AdminLogIn(string userName, string password, string newPassword);
        
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        string StreamTokenRequest();

        /// <summary>
        /// Returns a plain int rather than a contract type, so callers must interpret the number
        /// themselves.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        int AdminLogInCheck();

        /// <summary>
        /// None of these operations sets IsOneWay, so even a void one like this is request-reply:
        /// the caller blocks until the server finishes and can receive a CustomFault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void AdminLogOut();

        /// <summary>
        /// Both ids are needed to address a session; a session id alone is not enough for this
        /// call.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfSession GetSessionInfo(int locationID, int sessionID);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfRoi GetRoiInfo(int roiID);
        
        /// <summary>
        /// Accepts a whole WcfEmployeeToken and returns only a string, while EmployeeTokenUpdate
        /// takes the same type and returns nothing.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        string GetEmployeeToken(WcfEmployeeToken token);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfPersonalTool GetPersonalTool(int id);

        /// <summary>
        /// Looks up the in-process record by the personal tool's id, the same int that
        /// GetPersonalTool accepts.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfToolInProcess GetToolInProcessByPersonalToolId(int id);

        /// <summary>
        /// The recipients arrive as a plain string array; an empty array is still a valid message
        /// at the contract level.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void SendEmail(string subject, string body, string[] emailAddresses);

        /// <summary>
        /// The pair of objectType and objectId names the owner of the attachments, and
        /// AddAttachmentLink and DeleteAttachment address their owner with the same pair.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfAttachmentFileInfo> GetAttachmentInfo(WcfAttachmentInfoTransferRequest.ObjectTypes objectType, int objectId);

        /// <summary>
        /// Takes the device location id, while the matching logout request takes no arguments at
        /// all.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void SeatAttendantLoginRequest(int deviceLocationId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void SeatAttendantLogoutRequest();

        /// <summary>
        /// workLocationParentId is nullable, so a caller may send null when the work location has
        /// no parent id to pass.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void SeatSessionStartRequest(int sessionEmpId, WcfLocation workLocation, int? workLocationParentId, WcfLocationGeneric locationGeneric, string workOrder);

        /// <summary>
        /// The signature arrives as a single string, so any encoding of it is agreed between client
        /// and server rather than by this contract.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void SeatSessionCompleteRequest(string sigString);

        #region Database Updates

        /// <summary>
        /// Most update operations return the same type they receive, so the server can send back
        /// its own version of the record after saving it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfAuditTypeUpdate AuditTypeUpdate(WcfAuditTypeUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfCertification CertificationUpdate(WcfCertification update);

        /// <summary>
        /// The list-based operations take and return whole lists in a single request, so one fault
        /// covers the entire batch.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfDefaultTool> DefaultToolsUpdate(List<WcfDefaultTool> update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfEmployeeUpdate> EmployeeUpdates(List<WcfEmployeeUpdate> updates);

        /// <summary>
        /// One of the few updates that return nothing; the caller gets only completion or a fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void EmployeeTokenUpdate(WcfEmployeeToken update);

        /// <summary>
        /// The callback contract's OnFileTransferComplete carries the same WcfFileTransferRequest
        /// type, so a transfer started here can be matched to that notification.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfFileTransferRequest DeviceFileTransferRequest(WcfFileTransferRequest request, int deviceLocationId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfGroupUpdate> GroupUpdates(List<WcfGroupUpdate> updates);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfLocalFileServer LocalFileServerUpdate(WcfLocalFileServer update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfLocationGeneric LocationGenericUpdate(WcfLocationGeneric update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfLocationUpdate> LocationUpdates(List<WcfLocationUpdate> updates);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfMaintenanceType MaintenanceTypeUpdate(WcfMaintenanceType update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfMasterToolUpdate> MasterToolsUpdate(List<WcfMasterToolUpdate> update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfNotificationUpdate NotificationUpdate(WcfNotificationUpdate update);

        /// <summary>
        /// The SMTP password travels as its own argument beside the parameters object. The null
        /// default applies only to C# callers that use this interface type, and the message sent on
        /// the wire always carries a value for it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfServiceParameters ParametersUpdate(WcfServiceParameters update, string smtpPassword, int? deviceLoggedInEmployeeIdOverride = null);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfProfile ProfileUpdate(WcfProfile update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfProfilesGrantingUpdate ProfilesGrantingUpdate(WcfProfilesGrantingUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfReport ReportUpdate(WcfReport update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfScheduledReport ScheduledReportUpdate(WcfScheduledReport update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfShift ShiftUpdate(WcfShift update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfStatusType StatusTypeUpdate(WcfStatusType update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfTemplateUpdate TemplateUpdate(WcfTemplateUpdate update);

        /// <summary>
        /// The tool and pocket operations that take deviceLocationId receive the device location as
        /// a separate argument from the change data.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfToolChangeUpdate> ToolChangeUpdate(List<WcfToolChangeUpdate> updates, int deviceLocationId);

        /// <summary>
        /// Reports its result only as a bool, not as an updated record.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        bool ToolInstanceChangeMasterToolUpdate(int toolId, int newMasterToolId, int deviceLocationId);

        /// <summary>
        /// OnToolResponsibilityUpdateComplete in the callback contract passes back a tool id
        /// together with the same kind of device location id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfToolResponsibilityUpdate ToolResponsibilityUpdate(WcfToolResponsibilityUpdate update, int deviceLocationId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfUnit UnitUpdate(WcfUnit update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfVerificationUpdate VerificationUpdate(WcfVerificationUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfPocket PocketChangeUpdate(WcfPocket update, int deviceLocationId);

        /// <summary>
        /// One operation serves both directions, selected by isDeleting, and returns an int instead
        /// of a record.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        int TrackingBagUpdate(string bagTag, bool isDeleting, int? deviceLoggedInEmployeeIdOverride = null);

        /// <summary>
        /// Like TrackingBagUpdate, this takes an isDeleting flag and an optional employee id
        /// override.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfPersonalTool> PersonalToolUpdate(List<WcfPersonalTool> update, bool isDeleting, int? deviceLoggedInEmployeeIdOverride = null);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfCustomizationUpdate CustomizationUpdate(WcfCustomizationUpdate update);

        /// <summary>
        /// Takes only ids, yet returns full WcfToolUpdate records.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfToolUpdate> ToolScrapAtOrgLoc(List<int> ids);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void AddAttachmentLink(WcfAttachmentInfoTransferRequest.ObjectTypes objectType, int objectId, WcfAttachmentFileInfo attachmentInfo);

        /// <summary>
        /// Takes the same objectType, objectId and WcfAttachmentFileInfo arguments as
        /// AddAttachmentLink, so the two calls mirror each other.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void DeleteAttachment(WcfAttachmentInfoTransferRequest.ObjectTypes objectType, int objectId, WcfAttachmentFileInfo attachmentInfo);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfUserDefinedField> UserDefinedFieldUpdates(List<WcfUserDefinedField> updates);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfWorkOrderWhiteListUpdate WorkOrderWhiteListUpdate(WcfWorkOrderWhiteListUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfAutomation> AutomationUpdate(List<WcfAutomation> updates);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfIssueRule> IssueRuleUpdate(List<WcfIssueRule> updates);

        /// <summary>
        /// Like the other list-based updates, sends all categories and returns all of them in one
        /// round trip.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfCategoryUpdate> CategoryUpdates(List<WcfCategoryUpdate> updates);

        #endregion
    }
}
