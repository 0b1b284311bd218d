/*
 * Declares the WCF contracts and shared enums that devices, drop-off stations and file-stream
 * clients use to talk to the tool control service. IDeviceService is a duplex contract. Clients
 * call its operations and receive calls from the server through IDeviceServiceCallback. It also
 * inherits IAdminClientService and IDropOffDeviceService, so one endpoint exposes all three
 * operation sets. IFileStreamService moves bulk data as Stream values, and IStreamingInfo pairs it
 * with the token that its DbStream and PullSectionReportData calls take. The smaller interfaces
 * and the MassEdit and Wcf enums are shared shapes for the types behind these contracts.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Data.Common;
using System.IO;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Enums;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.Interfaces
{
    /// <summary>
    /// CallbackContract makes this contract duplex, so it needs a binding that supports callbacks.
    /// WCF requires a derived contract's callback to derive from the callback contract of each base
    /// contract. That is why IDeviceServiceCallback extends IAdminClientServiceCallback.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IDeviceServiceCallback))]
    [ServiceKnownType(typeof(WcfToolDisplay))]
    [ServiceKnownType(typeof(WcfTrackingBag))]
    public interface IDeviceService : IAdminClientService, IDropOffDeviceService
    {
        /// <summary>
        /// Each FaultContract in these contracts lets the operation send a typed SOAP fault with a
        /// CustomFault detail. A WCF client receives it as FaultException&lt;CustomFault&gt;.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfBasicConnectionInfo Connect(string serialNumber, string softwareVersion);

        /// <summary>
        /// Returns the same WcfBasicConnectionInfo as Connect, but takes a token in addition to the
        /// serial number and software version.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfBasicConnectionInfo TokenConnect(
             string token,
             string serialNumber,
             string softwareVersion
            );

        /// <summary>
        /// Takes the credential type as a plain int. LogIn on the drop-off contract takes the same
        /// kind of value as AuthenticationCredentialTypes.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        string JwtTokenRequest(
            string serialNumber,
            int credentialType,
            string credential1,
            string credential2
            );

        /// <summary>
        /// Reports its outcome for the token as a bool, so callers must check the result as well as
        /// handle faults.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        bool JwtTokenAuthenticate(
            string token
            );


        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void ReportEventLog(List<WcfEventLog> eventLog);

        /// <summary>
        /// The reply is a list of WcfDevicePartNumberSyncInfo, a different type from the
        /// WcfNewToolMasterInfo entries sent.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfDevicePartNumberSyncInfo> SyncDevicePartNumbers(List<WcfNewToolMasterInfo> devicePartInfo);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void UpdatePocketSignatures(List<WcfPocketSignature> pocketSignatures);

        /// <summary>
        /// responsibleEmployeeId is passed beside the drawer sync info rather than inside it. The
        /// reply is a list of per-pocket sync data.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfPocketSyncData> SyncDeviceDrawer(WcfDeviceDrawerSyncInfo deviceToolInfo, int responsibleEmployeeId);

        /// <summary>
        /// Takes and returns the same WcfDeviceSubLocationSyncInfo type, so one shape carries both
        /// the request and the reply.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfDeviceSubLocationSyncInfo SyncSubLocations(WcfDeviceSubLocationSyncInfo deviceSubLocationInfo);

        /// <summary>
        /// Takes the same credential type and two credential strings as JwtTokenRequest.
        /// JoinServiceMerge takes only a flag, so the device it applies to is not among its
        /// arguments.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfDeviceJoinServiceInfo JoinServiceStart(
                string serialNumber,
                string versionNumber,
                int credentialType,
                string credential1,
                string credential2
            );

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void BackupDeviceParameters(
            List<WcfParameter> parameters
            );

        /// <summary>
        /// Returns a list of the same WcfToolUpdate type it receives.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfToolUpdate> UpdateTools(List<WcfToolUpdate> updates);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void JoinServiceMerge(
            bool deactivateTools
            );

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void ReportBatteryStatus(List<WcfBattery> statuses);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfDefaultTool AddDefaultTool(WcfDefaultTool defaultTool);

        /// <summary>
        /// Takes the WcfFileTransferRequest type that OnFileTransferRequest delivers and that
        /// IFileStreamService.PullFile accepts.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void FileTransferComplete(
            WcfFileTransferRequest request
            );

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void ReportSession(WcfSession session);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfToolUpdate GetToolUpdate(int toolId);

        /// <summary>
        /// Takes only a tool id; the matching server-to-client call is OnToolResponsibilityUpdate.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void ToolResponsibilityUpdateComplete(int toolId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfPocket UpdatePocket(WcfPocket update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfCompartmentUpdate> UpdateCompartment(
            List<WcfCompartmentUpdate> update
            );

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void UpdateDrawerData(
            WcfDrawerData drawerData
            );

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void UpdateDrawerRois(
            WcfDeviceDrawerSyncInfo update
            );

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfDeviceUpdate DeviceUpdate(
            WcfDeviceUpdate update
            );

        /// <summary>
        /// Returns the interface ITagLookupResult, so the concrete type sent back must be one the
        /// serializer knows.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        ITagLookupResult TagLookup(
            string tag
            );

        /// <summary>
        /// Returns WcfIssueRuleStat entries for one employee id, the same result type as
        /// GetEmployeeAvailableAssignedToolInfo.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfIssueRuleStat> GetEmployeeIssuedInfo(
            int employeeId
            );

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfIssueRuleStat> GetEmployeeAvailableAssignedToolInfo(int employeeId);
    }

    /// <summary>
    /// The service calls these operations on a connected client. None is marked IsOneWay, so each
    /// call waits for the client's reply, and a CustomFault raised on the client comes back to the
    /// service.
    /// </summary>
    public interface IDeviceServiceCallback : IAdminClientServiceCallback
    {
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnPocketChangeUpdate(WcfPocket update, int respEmpId);

        /// <summary>
        /// Sends a batch of changes with a single respEmpId and a single EventLogInfo for the whole
        /// list.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnToolChangeUpdate(List<WcfToolChangeUpdate> updates,
            int respEmpId, EventLogInfo eventLogInfo);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnToolResponsibilityUpdate(
            WcfToolResponsibilityUpdate update,
            int respEmpId
            );

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnFileTransferRequest(WcfFileTransferRequest fileInfo);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnSeatAttendantLoginRequest(int respEmpId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnSeatAttendantLogoutRequest(int respEmpId);

        /// <summary>
        /// Session start and complete both take an EventLogInfo and the employee id of the session.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnSeatSessionStartRequest(EventLogInfo eventInfo, int sessionEmpId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnSeatSessionCompleteRequest(
                EventLogInfo eventInfo, int sessionEmpId
            );

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnToolQuantityMonitorUpdated(
            WcfToolQuantityMonitor update
            );

        /// <summary>
        /// employeeId, locationId, locationIdToClear and issuedTime are nullable, so null can be
        /// sent for each one independently. toolId and respEmpId must always be supplied.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnIssuedToolChangeUpdate(
            int toolId,
            int? employeeId,
            int? locationId,
            int? locationIdToClear,
            DateTime? issuedTime,
            int respEmpId
            );

        /// <summary>
        /// Carries the tool id together with the id of its new master tool.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnToolInstanceMasterUpdate(
            int toolId,
            int newMasterToolId,
            int respEmpId
            );
    }

    /// <summary>
    /// A service contract of its own with no callback contract, so it can be exposed alone.
    /// IDeviceService inherits every one of its operations.
    /// </summary>
    [ServiceContract]
    public interface IDropOffDeviceService
    {       
        /// <summary>
        /// LogOut takes no parameters, so which login it ends is not passed in its arguments.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfDropOffDeviceLogInInfo LogIn(
            AuthenticationCredentialTypes credentialType,
            string credential1,
            string credential2
            );

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfPersonalTool[] GetPersonalToolDropOffCandidatesList(
                int employeeId
            );

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfTrackingBag[] TrackingBagPickupListGet();

        /// <summary>
        /// The element names process, tool and personalTool exist only in C#. The runtime type is
        /// ValueTuple with fields Item1 to Item3.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<(WcfToolInProcess process, WcfToolDisplay tool, WcfPersonalTool personalTool)>
            ToolsInProcessWithToolFilterByLocationId(int locationId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfToolDisplay[] GetToolsByTrackingId(
            int id
            );

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfPersonalTool[] PersonalToolsGetByTrackingId(
            int trackingId
            );

        /// <summary>
        /// Standard tools and personal tools are sent as separate id lists, together with one
        /// compartment number, status updates and a bag tag. PickUpTools and ConfirmTools take
        /// process ids instead of tool ids.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfToolInProcess> DropOffTools(
            List<int> toolIds,
            List<int> personalToolIds,
            int compartment,
            List<WcfToolStatusUpdate> statusUpdates,
            string bagTag
            );

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void PickUpTools(List<int> processIds, List<WcfToolStatusUpdate> statusUpdates);

        /// <summary>
        /// Splits the process ids into two lists: confirmed, and not in the bag.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void ConfirmTools(
            List<int> confirmedProcessIds,
            List<int> notInBagProcessIds,
            List<WcfToolStatusUpdate> statusUpdates
            );

        /// <summary>
        /// Shares the isFromDevice flag with CompleteToolProcesses and also names a courier, a
        /// destination employee and a destination location.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfToolInProcess> DeliveringTools(
            List<int> toolIds,
            List<int> personalToolIds,
            int courierId,
            int destinationEmpId,
            int destinationLocationId,
            bool isFromDevice
            );

        /// <summary>
        /// Identifies items by process ids, while ReceiveTools that follows takes tool ids and
        /// personal tool ids.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void ToolsWaitingToBeReceived(
                int compartment, int destinationEmployeeId, List<int> processIds
            );

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void ReceiveTools(List<int> toolIds, List<int> personalToolIds);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void CompleteToolProcesses(
            List<int> toolIds,
            List<int> personalToolIds,
            bool isFromDevice);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfEmployee[] GetEmployeesWithIssuedTools();

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfTrackingBag TrackingBagGet(string tag);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfToolInProcess> ToolsInProcessFilterByLocationIdOrDestLocationId(
            int locationId
            );

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<(WcfToolInProcess process, WcfToolDisplay tool, WcfPersonalTool personalTool)>
            ToolsInProcessFilterByDestLocationId(int locationId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void LogOut();

        /// <summary>
        /// Answers with a bool for a tag string; TrackingBagGet looks up a bag by the same kind of
        /// tag.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        bool ValidateAvailableTag(string tag);
    }
    /// <summary>
    /// The second SendEmail overload adds an attachment file name plus flags for deleting the
    /// attachment and for inline placement.
    /// </summary>
    public interface IEmailSupport
    {
        void SendEmail(string subject, string body, string[] addresses);
        void SendEmail(string subject, string body,
            string[] emailAddresses,
            string attachmentFileName,
            bool deleteAttachment,
            bool inline
            );
        void Dispose();
    }

    /// <summary>
    /// Extends ICommunicationObject, so a reference of this type also exposes Open, Close, Abort
    /// and State for the underlying channel.
    /// </summary>
    [ServiceContract]
    public interface IFileStreamService : ICommunicationObject
    {
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        Stream PullFile(WcfFileTransferRequest info);

        /// <summary>
        /// Takes the Stream as its only parameter, which is the form WCF streamed transfer needs
        /// for an incoming body. No other request details travel in this call.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void PushFile(Stream data);

        /// <summary>
        /// Both DbStream and PullSectionReportData take a streamToken beside the request, which is
        /// the value IStreamingInfo.StreamToken holds.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        Stream DbStream(WcfDbStreamRequest request, string streamToken);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        Stream PullSectionReportData(
            WcfReportRequestData request,
            string streamToken
            );

        /// <summary>
        /// Each Download operation takes no arguments and returns its content as a Stream.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        Stream DownloadAdminUpdate();

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        Stream DownloadAdminUpdateLocalUser();

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        Stream DownloadDeviceUpdate();

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        Stream DownloadToolCribUpdate();

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        Stream DownloadKioskUpdate();

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        Stream DownloadPortalUpdate();

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        Stream DownloadKeylessEntryUpdate();
    }

    public interface IHotLinkListProvider
    {
        /// <summary>
        /// isSingleSelection is passed through to the provider, which builds the option list for
        /// that mode.
        /// </summary>
        List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection);
    }

    public interface IHotLinkListProviderPlusNavigation : IHotLinkListProvider
    {
        /// <summary>
        /// Adds a single primary option, built with a DbConnectionStringBuilder supplied by the
        /// caller.
        /// </summary>
        HotLinkOption GetPrimaryNavigationOption(
            DbConnectionStringBuilder dbConnectionString
            );
    }

    public interface IImagePusherInfo
    {
        WcfFileTransferRequest GetImageFileTransferInfo();
    }

    public interface ILoggable
    {
        string LogInfo();
    }

    public interface IReportEventLog
    {
        void ReportEventLogs(List<WcfEventLog> eventLogs);
    }

    public interface IScreenControl
    {
        /// <summary>
        /// Holds the selected object, which through I_IdObject exposes an int Id alongside its
        /// DisplayName.
        /// </summary>
        IScreenObject SelectedScreenObject { get; set; }
    }

    public interface IScreenObject : I_IdObject
    {
        string DisplayName { get; }
    }

    public interface IStreamingInfo
    {
        /// <summary>
        /// StreamInterface is read-only, while StreamToken can be replaced by callers.
        /// </summary>
        IFileStreamService StreamInterface { get; }
        string StreamToken { get; set; }
    }

    /// <summary>
    /// Extends IDisposable, so holders are expected to dispose the provider when done.
    /// </summary>
    public interface IUserDefinedFieldCacheProvider : IDisposable
    {
        List<WcfUserDefinedField> GetUserDefinedFieldCache(
            UserDefinedFieldTargets targetTable
            );

        void RefreshCache();

        /// <summary>
        /// This RefreshCache overload lets the caller supply the DbConnection to use; the
        /// parameterless overload does not.
        /// </summary>
        void RefreshCache(DbConnection dbConnection);
    }

    public interface I_IdObject
    {
        int Id { get; }
    }
}

namespace ToolControlSystem.MassEdit
{
    /// <summary>
    /// No member has an explicit value, so each takes its position from zero:
    /// ToolMustBelongToDevice is 0, CantDeactivateToolInPocket is 1, and ToolIsNotInventory is 46.
    /// Inserting or reordering members renumbers every later one. An unset value reads as
    /// ToolMustBelongToDevice.
    /// </summary>
    public enum ChangeProhibitedReasons
    {
        ToolMustBelongToDevice,
        CantDeactivateToolInPocket,
        CantDeactivateDevice,
        AlreadyDeactivated,
        ItemNotFound,
        CantDeliverNonIssuedTool,
        CantMoveHomeLocationForKitTool,
        ToolMustBeIssuedBeforeMovingToAnotherDevice,
        CantMoveHomeLocationForDevice,
        CantMoveHomeLocationToolInPocket,
        CantCompleteToolNotInProcess,
        NoTagFound,
        TagTooLong,
        MasterStillHasInstance,
        UnexpectedValidationError,
        CanOnlyDeactivateWorkLocations,
        NoChangeAvailable,
        TargetIsIncorrectType,
        CannotSave,
        AlreadyScrapped,
        ItemInvalid,
        EntityTypeBlocks,
        OperationNotApplicable,
        LocationTypeIsNotWork,
        LocationInInvalidState,
        UNKNOWN,
        NotEditable,
        ProhibitedByPermissionToLocation,
        Invalid,
        ConsumableToolBehavior,
        ToolInUse,
        Custom,
        NoToolProcess,
        UNKNOWN_TOOL_ID,
        TOOL_IS_NOT_ISSUED,
        TOOL_IS_PQS,
        TOOL_IS_DEACTIVATED,
        UnableToGenerateTag,
        KitsNotSupported,
        ToolAlreadyDeactivated,
        ToolStillInMachine,
        ToolNotFound,
        ToolChangeMustBeFromSelectedAsset,
        ToolIsAttachedToParent,
        ToolIsInAPocketChangeHomeLocation,
        KitIssued,
        ToolIsNotInventory,
    }

    /// <summary>
    /// ErrorType reports the reason as a ChangeProhibitedReasons value, next to the
    /// IsUnsupportedRequest flag.
    /// </summary>
    public interface IMassEditItem
    {
        int HomeLocationId { get; }
        int DeviceLocationId { get; }
        bool IsUnsupportedRequest { get; }
        ChangeProhibitedReasons ErrorType { get; }
    }

    /// <summary>
    /// Inherits ILoggable, so every request also supplies a LogInfo string beside its EditTargets.
    /// </summary>
    public interface IMassEditRequest : ILoggable
    {
        List<BaseObjectTarget> EditTargets { get; }
    }
}

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// The values are explicit, so the default value 0 is FlexHub_Inventory.
    /// </summary>
    public enum CompartmentTypes
    {
        FlexHub_Inventory = 0,
        FlexHub_DropOff = 1,
        RotaryTambour_Inventory = 2,
    }

    public enum AutomationConditionalType
    {
        /// <summary>
        /// Obsolete causes a compiler warning on any reference to DummyType.
        /// default(AutomationConditionalType) still yields it, because its value is 0.
        /// </summary>
        [Obsolete("Default value is not a valid type")]
        DummyType = 0,
        ConditionalAND = 1,
        ConditionalOR = 2,

        /// <summary>
        /// The values jump from 2 to 2048, then 4096 and 4097 to 4101, so they must be kept as
        /// written and not renumbered.
        /// </summary>
        StatusTypeIdIs = 2048,
        MasterToolId = 4096,

        StatusTypeActive = 4097,
        StatusTypeInactive = 4098,
        NotAssignedToEmp = 4099,
        MaintenanceTypeOverdue = 4100,
        Category = 4101
    }

    public enum AutomationActionType
    {
        /// <summary>
        /// Same pattern as above: 0 is a marked placeholder, and the real actions run from 1 to 5.
        /// </summary>
        [Obsolete("Default value is not a valid type")]
        DummyType = 0,
        AssignToAffectedEmp = 1,
        UnassignFromEmp = 2,
        SetStatus = 3,
        ClearStatus = 4,
        MaintenanceReset = 5
    }

    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no member and Enum.IsDefined returns
    /// false for it.
    /// </summary>
    public enum FxModuleItemTypes
    {
        Door = 1,
        Drawer = 2,
        ControlModule = 3,
        ChuteDropOffDoor = 4,
        EmptySpace = 5,
        BagTagDrawer = 6,
        ChutePickupDoor = 7,
        Frame = 8,
    }
}
