using System.ComponentModel;

namespace ToolControlSystem.Enums
{
  [TypeConverter(typeof(LocalizedEnumConverter))]
  public enum Permissions
  {
    // label EMPLOYEE INFORMATION
    // help "Defines all permisssions associated with employees for the current user."

    #region Employee Privilege Macro Group

    // label View Employees
    // help 'Allows the current user to view the details of an employee, but not change them. For example allows viewing pin code, but does not allow changes to pin code.'
    // warning "Any changes made to this employee's information will have no effect until the next manual synchronization."
    EmployeeInfoView = 0x0000,

    // label Edit Employees
    // help 'Allows the current user to edit the details of an employee. For example allows viewing pin code, and allows changing pin code.'
    // warning "Any changes made to this employee's information will have no effect until the next manual synchronization."
    EmployeeInfoEdit = 0x0001,

    // label Add/Remove Employees
    // help 'Allows the current user to change the existence of an employee. Add-Remove conveys an implicit permission to view and edit all employees.'
    // warning "Any changes made to this employee's information will have no effect until the next manual synchronization."
    EmployeeAddRemove = 0x0002,

    // label Photo
    // help 'Allows the current user to change the employees photo.'
    // warning "Any changes made to this employee's information will have no effect until the next manual synchronization."
    EmployeePhotoEdit = 0x0003,

    // label Contact Info View
    // help 'Allows the current user to view the details of an employee, but not change them. For example allows viewing contact details, but does not allow changes to contact details.'
    // warning "Any changes made to this employee's information will have no effect until the next manual synchronization."
    ContactInfoView = 0x0004,

    // label Contact Info Edit
    // help 'Allows the current user to edit the details of an employee. For example allows viewing contact details, and allows changing contact details.'
    // warning "Any changes made to this employee's information will have no effect until the next manual synchronization."
    ContactInfoEdit = 0x0005,

    // label Admin Access
    // help 'Allows the current user to change the admin access authorization.'
    // warning "Any changes made to this employee's information will have no effect until the next manual synchronization."
    AdminAccessEdit = 0x0006,

    // label badge
    // help 'Allows the current user to change the availability and expiration of badges.'
    // warning "Any changes made to this employee's information will have no effect until the next manual synchronization."
    BadgeEdit = 0x0007,

    // label Temp Badge
    // help 'Allows the current user to change the expiration time of a temp badge.'
    // warning "Any changes made to this employee's information will have no effect until the next manual synchronization."
    TempBadgeEdit = 0x0008,

    // label Signature
    // help 'Allows the current user to view the employee acknowledgement signature.'
    // warning "Any changes made to this employee's information will have no effect until the next manual synchronization."
    EmployeeSignatureView = 0x008B,

    #endregion Employee Privilege Macro Group

    // label WORK LOCATION INFORMATION

    #region Location Privilege Macro Group

    // label View Locations
    // help 'Allows the current user to view the details of a location, but not change them. For example allows viewing location name, but does not allow changes to create move or edit locations'
    // warning "Any changes made to this Location's information will have no effect until the next manual synchronization."
    LocationInfoView = 0x0080,

    // label Move Work Locations
    // help 'Allows the current user to move which locations are inside other locations during move and copy work operations. Also allows the current user to move locations back to the root level.'
    // warning "Any changes made to this Location's information will have no effect until the next manual synchronization."
    LocationWorkMove = 0x0081,

    // label Edit Work Locations
    // help 'Allows the current user to rename, deactivate and reactivate and change sequence number of work location.'
    // warning "Any changes made to this Location's information will have no effect until the next manual synchronization."
    LocationWorkEdit = 0x0082,

    // label Drawer Work
    // help 'Allows the current user to assign work ilocations with themselves as destination object of I/O transactions.'
    // warning "Any changes made to this Location's information will have no effect until the next manual synchronization."
    LocationWorkIssueTo = 0x0083,

    // label Move device locations
    // help 'Allows the current user to move which locations are inside other locations during move and copy devices operations. Also allows the current user to move organizational locations back to the root level'
    // warning "Any changes made to this Location's information will have no effect until the next manual synchronization."
    LocationDeviceMove = 0x0084,

    // label Edit device locations
    // help 'Allows the current user to rename, deactivate and reactivate and change sequence number of device locations.'
    // warning "Any changes made to this Location's information will have no effect until the next manual synchronization."
    LocationDeviceEdit = 0x0085,

    // label Drawer Device
    // help 'Allows the current user to assign drawers with themselves as destination object of I/O transactions.'
    // warning "Any changes made to this Location's information will have no effect until the next manual synchronization."
    LocationDeviceIssueFrom = 0x0087,

    // label Drawer Device
    // help 'Allows the current user to assign drawers with themselves as destination object of I/O transactions.'
    // warning "Any changes made to this Location's information will have no effect until the next manual synchronization."
    LocationDeviceAttendant = 0x0086,

    // label Design Organization
    // help 'Allows the current user to edit the organization of their locations.'
    // warning "Any changes made to this Location's information will have no effect until the next manual synchronization."
    LocationOrgEdit = 0x0088,

    // label Location Event History
    // help 'Allows the current user to view the location audit trail.'
    // warning "Any changes made to this Location's information will have no effect until the next manual synchronization."
    LocationEventView = 0x0089,

    // Notifications
    // help 'Allows the current user to edit location notifications.'
    // warning "Any changes made to this Location's notifications will have no effect until the next manual synchronization."
    NotificationsEdit = 0x008A,

    #endregion Location Privilege Macro Group

    // label GROUP INFORMATION

    #region Group Privilege Macro Group

    // label View Groups
    // help 'Allows the current user to view the details of a group, but not change them.'
    // warning "Any changes made to this group's information will have no effect until the next manual synchronization."
    // warning "This does not include the group membership, that privilege must be granted seperately."
    GroupInfoView = 0x0100,

    // label Edit Groups
    // help 'Allows the current user to edit the details of a group.'
    // warning "Any changes made to this group's information will have no effect until the next manual synchronization."
    // warning "This does not include the group membership, that privilege must be granted separately."
    GroupInfoEdit = 0x0101,

    // label Add/Remove Groups
    // help 'Allows the current user to change the existence of a group.'
    // warning "Any changes made to a group's information will have no effect until the next manual synchronization."
    // warning "This does not include the group membership, that privilege must be granted separately."
    GroupAddRemove = 0x0102,

    // label Membership
    // help 'Allows the current user to change the membership of the group.'
    // warning "Any changes made to a group's information will have no effect until the next manual synchronization."
    GroupMemberChange = 0x0103,

    #endregion Group Privilege Macro Group

    // label STANDALONE OBJECTS

    #region Standalone Macro Group

    // label Add/Edit/Remove Tools Masters
    // help 'Allows the current user to create, modify, and delete a Tool Master.'
    // warning "Any changes made to this Master's information will have no effect until the next manual synchronization."
    MasterToolsEdit = 0x0180,

    // label Template Management
    TemplateEdit = 0x0181,

    // label Verification Definitions
    // help 'Allows the current user to create, modify, and delete Verification Definitions.'
    // warning "Any changes made to the verification definition information will have no effect until the next manual synchronization."
    VerificationsEdit = 0x0182,

    // label Maintenance Type Definitions
    // help 'Allows the current user to create, modify, and delete Maintenance Type Definitions.'
    // warning "Any changes made to the maintenance type definition information will have no effect until the next manual synchronization."
    MaintenanceTypeEdit = 0x0183,

    // label Unit Type Definitions
    // help 'Allows the current user to create, modify, and delete Unit Type Definitions.'
    // warning "Any changes made to the unit type definition information will have no effect until the next manual synchronization."
    UnitsEdit = 0x0184,

    // label Profile Definitions
    // help 'Allows the current user to create, modify, and delete Profile Definitions.'
    // warning "Any changes made to the profile definition information will have no effect until the next manual synchronization."
    ProfilesEdit = 0x0185,

    // label Certification Definitions
    // help 'Allows the current user to create, modify, and delete Certification Definitions.'
    // warning "Any changes made to the certification definition information will have no effect until the next manual synchronization."
    CertificationsEdit = 0x0186,

    // label Audit Type Definitions
    // help 'Allows the current user to create, modify, and delete Audit Type Definitions.'
    // warning "Any changes made to the audit type definition information will have no effect until the next manual synchronization."
    AuditTypesEdit = 0x0187,

    // label Tool Tracking
    // help 'Allows the current user to maintain Tool Tracking entries in Service'
    // warning "Any changes made to the Tool Tracking information will have no effect until the next manual synchronization."
    TrackingBagsEdit = 0x0188,

    #endregion Standalone Macro Group

    // label ADMINISTRATION

    #region Administration Macro Group

    // label Network Administration
    // help 'Allows the current user to alter certain network settings.'
    // warning "Any changes made to this Device's information will have no effect until the next manual synchronization."
    NetworkSettings = 0x0200,

    // label System Configuration
    // help 'Allows the current user to edit all Service configuration sections including time settings, device banners, lock outs and customizations.'
    // warning "Any changes made to system configuration will have no effect until the next manual synchronization."
    SystemConfigEdit = 0x0201,

    // label Diagnostics
    // help 'Allows the current user to access diagnostics module for both Service and Device.'
    // warning "Any changes made in the diagnostics module will likely have situational effects concerning connectivity and data synchronization."
    Diagnostics = 0x0202,

    // label Multi-Object Management
    // help 'Allows the current user to create, modify, and delete object definitions like Bin Locations and Locations.'
    // warning "Any changes made to business objects will likely have situational effects concerning connectivity and data synchronization."
    MultiObjectEdit = 0x0203,

    // label Reports Sharing
    // help 'Allows users to share their work specific reports with other users in the system.'
    // warning "Any reports shared with other users will have no effect until the next time they synchronize."
    ReportsShare = 0x0280,

    // label Scheduled Reports
    // help 'Allows users to schedule their work specific reports to be ran on a specified time interval'
    // warning "Any changes made to scheduled reports will have no effect until the next time the report runs."
    ScheduleReport = 0x0281,

    // label Training Access
    // help 'Allows user to train an entire drawer without specifying a tool.'
    // warning "Any changes made to this user's screen lock will have no effect until the next time they authorize access to a device."
    ToolTrainingDrawer = 0x0300,

    // label Tool Training
    // help 'Allows user to train a single using the Tools by Drawer Technical Services tool access method.'
    // warning "Any changes made to this user's screen lock will have no effect until the next time they authorize access to a device."
    ToolTrainingSingle = 0x0301,

    // label Device Audit
    // help 'Allows the user to view all auditing of device access and transactions regardless of the device they are currently logged in on.'
    // warning "Any changes made to this user's ability to view device auditing will have no effect until the next time they authorize access to a device."
    DeviceAudit = 0x0302,

    // label Device Access
    // help 'Allows the user to access the device and perform I/O transactions based on their existing badge access profiles.'
    // warning "Any changes made to this user's screen lock will have no effect until the next time they authorize access to a device."
    DeviceAccess = 0x0303,

    // label Device Volume
    // help 'Allows the user to change the volume of the device system.'
    // warning "Any changes made to this user's ability to change device volume will have no effect until the next time they authorize access to a device."
    DeviceVolume = 0x0304,

    // label Device Time Setting
    // help 'Allows the user to change the date and time of the device system.'
    // warning "Any changes made to this user's ability to change device date and time drop tool will have no effect until the next time they authorize access to a device."
    DeviceDateTime = 0x0305,

    // label Network Administration
    // help 'Allows the current user to alter certain device network settings.'
    // warning "Any changes made to this user's ability to change device network settings will have no effect until the next time they authorize access to a device."
    DeviceNetworkSettings = 0x0306,

    // label Touch Screen Calibration
    // help 'Allows the current user to calibrate the touch screen. This privilege is necessary to change screens from portrait to landscape.'
    // warning "Any changes made to this user's ability to change the device screens calibration will have no effect until the next time they authorize access to a device."
    DeviceScreenCalibration = 0x0307,

    // label Service Communication
    // help 'Allows the current user to enter and exit force communications mode, allowing communication with the service independent of a badge swipe.'
    // warning "Any changes made to this user's ability to change device service communications setting will have no effect until the next time they authorize access to a device."
    DeviceServiceDiagnostics = 0x0308,

    // label Service Add/Remove
    // help 'Allows the current user to force a device to be removed from its home service from the device UI.'
    // warning "Any changes made to this user's ability to add/remove a device from a service will have no effect until the next time they authorize access to a device."
    DeviceServiceAddRemove = 0x0309,

    // label Device IT Administration
    // help 'Allows the current user access to the routine tasks required to maintain a device and perform IT tasks on behalf of the current service'
    // warning "Any changes made to this user's ability to access IT Administration tasks will have no effect until the next time they authorize access to a device."
    DeviceITFunctionAccess = 0x030A,

    // label Device Multiple Device Access
    // help 'Allows the current user access to issuing tools that are issued to other devices. Otherwise, that tool is rejected.'
    // warning "Any changes made to this user's ability to issue/return from another device will have no effect until the next time they authorize access to a device."
    DeviceAccessWithMultipleDeviceIssuedTools = 0x030B,

    // label Device Bypass Biometric Scan
    // help 'Allows the current user access to I/O transactions without requiring a biometric scan.'
    // warning "Any changes made to this user's ability to issue/return tools without a biometric scan will have no effect until the next time they authorize access to a device."
    DeviceBypassBiometricScan = 0x030C,

    // label Device Bypass Secondary Badge Verify
    // help 'Allows the current user access to I/O transactions without requiring a secondary badge and biometric scan.'
    // warning "Any changes made to this user's ability to issue/return tools without a secondary badge and biometric scan will have no effect until the next time they authorize access to a device."
    DeviceBypassSecondBadgeVerify = 0x030D,

    // label Drawer Drop
    // help 'Allows a vendor to force return another employees tool.'
    // warning "Any changes made to this user's ability to return another employees tool will have no effect until the next time they authorize access to a device."
    ToolReturnDeviceOtherUserToolDrop = 0x030E,

    // label Tool Courier
    // help 'Allows a vendor to force return another employees tool to a DIFFERENT drawer.'
    // warning "Any changes made to this user's ability to return another employees tool will have no effect until the next time they authorize access to a device."
    ToolCourier = 0x030F,

    // label Device Setup
    // help 'Allows a user to initially setup the device'
    // warning "Any changes made to this user's ability setup the device will have no effect until the next time they authorize access to a device."
    DeviceSetup = 0x0310,

    #endregion Administration Macro Group

    // label TOOL INFORMATION

    #region Tool Information Macro Group

    // label View Tools
    // help 'Allows the current user to view the details of a tool, but not change them.'
    // warning "Any changes made to this Tool's information will have no effect until the next manual synchronization."
    ToolInfoView = 0x0380,

    // label Edit Tools
    // help 'Allows the current user to edit the details of a tool.'
    // warning "Any changes made to this Tool's information will have no effect until the next manual synchronization."
    ToolCanEditInfo = 0x0382,

    // label Move Tool Home Locations
    // help 'Allows the current user to move the home location of tools.'
    // warning "Any changes made to this Tool's information will have no effect until the next manual synchronization."
    ToolCanChangeHomeLocation = 0x0383,

    // label Tool Tolerance
    // help 'Allows the current user to change the tool tolerance.'
    // warning "Any changes made to this Tool's information will have no effect until the next manual synchronization."
    ToolTolerance = 0x0381,

    // label Bypass Tool Status Lock Out
    // help 'Allows the current user to change tools to a status with an Issue lockout even if a tool is checked out.'
    BypassToolStatusIssueLockOut = 0x0384,
    
    // label Admin Override Tool Issued State
    // help 'Allows the current user to change the IssueState of a tool e.g. getting from Available to Issued and charging an employee for the tool.'
    AdminOverrideToolIssuedState = 0x0385,

    // Tool Edit For Other User
    // help 'Allows the current user to edit tools that also allows drop option for shared tools.'
    // warning "Any changes made to this tool's information will have no effect until the next synchronization."
    ToolStatusCanChangeForOtherUserIssuedTool = 0x500,

    #endregion Tool Information Macro Group

    // label TOOL STATUS SET

    #region ToolStatusSet Macro Group

    // label Tool Status Set #1
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet01 = 0x400,

    // label Tool Status Set #2
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet02 = 0x401,

    // label Tool Status Set #3
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet03 = 0x402,

    // label Tool Status Set #4
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet04 = 0x403,

    // label Tool Status Set #5
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet05 = 0x404,

    // label Tool Status Set #6
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet06 = 0x405,

    // label Tool Status Set #7
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet07 = 0x406,

    // label Tool Status Set #8
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet08 = 0x407,

    // label Tool Status Set #9
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet09 = 0x408,

    // label Tool Status Set #10
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet10 = 0x409,

    // label Tool Status Set #11
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet11 = 0x40A,

    // label Tool Status Set #12
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet12 = 0x40B,

    // label Tool Status Set #13
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet13 = 0x40C,

    // label Tool Status Set #14
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet14 = 0x40D,

    // label Tool Status Set #15
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet15 = 0x40E,

    // label Tool Status Set #16
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet16 = 0x40F,

    // label Tool Status Set #17
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet17 = 0x410,

    // label Tool Status Set #18
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet18 = 0x411,

    // label Tool Status Set #19
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet19 = 0x412,

    // label Tool Status Set #20
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet20 = 0x413,

    // label Tool Status Set #21
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet21 = 0x414,

    // label Tool Status Set #22
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet22 = 0x415,

    // label Tool Status Set #23
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet23 = 0x416,

    // label Tool Status Set #24
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet24 = 0x417,

    // label Tool Status Set #25
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet25 = 0x418,

    // label Tool Status Set #26
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet26 = 0x419,

    // label Tool Status Set #27
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet27 = 0x41A,

    // label Tool Status Set #28
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet28 = 0x41B,

    // label Tool Status Set #29
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet29 = 0x41C,

    // label Tool Status Set #30
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet30 = 0x41D,

    // label Tool Status Set #31
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet31 = 0x41E,

    // label Tool Status Set #32
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet32 = 0x41F,

    // label Tool Status Set #33
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet33 = 0x420,

    // label Tool Status Set #34
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet34 = 0x421,

    // label Tool Status Set #35
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet35 = 0x422,

    // label Tool Status Set #36
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet36 = 0x423,

    // label Tool Status Set #37
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet37 = 0x424,

    // label Tool Status Set #38
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet38 = 0x425,

    // label Tool Status Set #39
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet39 = 0x426,

    // label Tool Status Set #40
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet40 = 0x427,

    // label Tool Status Set #41
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet41 = 0x428,

    // label Tool Status Set #42
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet42 = 0x429,

    // label Tool Status Set #43
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet43 = 0x42A,

    // label Tool Status Set #44
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet44 = 0x42B,

    // label Tool Status Set #45
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet45 = 0x42C,

    // label Tool Status Set #46
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet46 = 0x42D,

    // label Tool Status Set #47
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusSet47 = 0x42E,

    #endregion ToolStatusSet Macro Group

    #region ToolStatusClear Macro Group

    // label Tool Status Clear #1
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear01 = 0x480,

    // label Tool Status Clear #2
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear02 = 0x481,

    // label Tool Status Clear #3
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear03 = 0x482,

    // label Tool Status Clear #4
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear04 = 0x483,

    // label Tool Status Clear #5
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear05 = 0x484,

    // label Tool Status Clear #6
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear06 = 0x485,

    // label Tool Status Clear #7
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear07 = 0x486,

    // label Tool Status Clear #8
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear08 = 0x487,

    // label Tool Status Clear #9
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear09 = 0x488,

    // label Tool Status Clear #10
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear10 = 0x489,

    // label Tool Status Clear #11
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear11 = 0x48A,

    // label Tool Status Clear #12
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear12 = 0x48B,

    // label Tool Status Clear #13
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear13 = 0x48C,

    // label Tool Status Clear #14
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear14 = 0x48D,

    // label Tool Status Clear #15
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear15 = 0x48E,

    // label Tool Status Clear #16
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear16 = 0x48F,

    // label Tool Status Clear #17
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear17 = 0x490,

    // label Tool Status Clear #18
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear18 = 0x491,

    // label Tool Status Clear #19
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear19 = 0x492,

    // label Tool Status Clear #20
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear20 = 0x493,

    // label Tool Status Clear #21
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear21 = 0x494,

    // label Tool Status Clear #22
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear22 = 0x495,

    // label Tool Status Clear #23
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear23 = 0x496,

    // label Tool Status Clear #24
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear24 = 0x497,

    // label Tool Status Clear #25
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear25 = 0x498,

    // label Tool Status Clear #26
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear26 = 0x499,

    // label Tool Status Clear #27
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear27 = 0x49A,

    // label Tool Status Clear #28
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear28 = 0x49B,

    // label Tool Status Clear #29
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear29 = 0x49C,

    // label Tool Status Clear #30
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear30 = 0x49D,

    // label Tool Status Clear #31
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear31 = 0x49E,

    // label Tool Status Clear #32
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear32 = 0x49F,

    // label Tool Status Clear #33
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear33 = 0x4A0,

    // label Tool Status Clear #34
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear34 = 0x4A1,

    // label Tool Status Clear #35
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear35 = 0x4A2,

    // label Tool Status Clear #36
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear36 = 0x4A3,

    // label Tool Status Clear #37
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear37 = 0x4A4,

    // label Tool Status Clear #38
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear38 = 0x4A5,

    // label Tool Status Clear #39
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear39 = 0x4A6,

    // label Tool Status Clear #40
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear40 = 0x4A7,

    // label Tool Status Clear #41
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear41 = 0x4A8,

    // label Tool Status Clear #42
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear42 = 0x4A9,

    // label Tool Status Clear #43
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear43 = 0x4AA,

    // label Tool Status Clear #44
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear44 = 0x4AB,

    // label Tool Status Clear #45
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear45 = 0x4AC,

    // label Tool Status Clear #46
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear46 = 0x4AD,

    // label Tool Status Clear #47
    // help 'Allows the user to do a custom function that is defined in the station row in tool status.'
    [NotLocalized]
    ToolStatusClear47 = 0x4AE,

    #endregion ToolStatusClear Macro Group
    MDICreateArea = 0x501,
    MDIDeleteArea = 0x502,
    MDICreateSegment = 0x503,
    MDIDeleteSegment = 0x504,
    MDICreateUnit = 0x505,
    MDIDeleteUnit = 0x506,
    MDICreateGroup = 0x507,
    MDIDeleteGroup = 0x508,
    MDICreateChildrenInRecipe = 0x509,
    MDICreateInput = 0x50A,
    MDIDeleteInput = 0x50B,
    MDICreateWholeNumberInput = 0x50C,
    MDIDeleteWholeNumberInput = 0x50D,
    MDICreateEnumeratedInput = 0x50E,
    MDIDeleteEnumeratedInput = 0x50F,
    MDICreateCheckUncheck = 0x510,
    MDIDeleteCheckUncheck = 0x511,
    MDICreateStep = 0x512,
    MDIDeleteStep = 0x513,
    MDIAssignInputToStep = 0x514,
    MDITriggerInput = 0x515,
    MDIUseSteps = 0x516,
    MDIHasAPermittedUser = 0x517,
    MDIAddUserToOwnerList = 0x518,
    MDIRemoveUserFromOwnerList = 0x519,
    MDIDefineString = 0x51A,
    MDICopyTargetString = 0x51B,
    MDIDeleteTargetString = 0x51C,
    MDIViewStringDefinition = 0x51D,
    MDIDefineToolpartStrings = 0x51E,
    MDICopyFlagsOnly = 0x51F,
    MDICancelCommand = 0x520,
    MDIDeleteCommand = 0x521,
    MDIAddCommandToGUI = 0x522,
    MDIRemoveCommandFromGUI = 0x523,
    MDICreateCommand = 0x524,
    MDICreateParameterToCommand = 0x525,
    MDIRemoveParameterFromCommand = 0x526,
    MDIEditFlagStatesInCommand = 0x527,
    MDISetCommandAsDefault = 0x528,
    MDISendCommand = 0x529,
    MDICombineCommands = 0x52A,
    MDIDeactivateComponents = 0x52B,
    MDIDeactivateFeatures = 0x52C,
    MDIUndefineCancel = 0x52D,
    MDIActionOutsideUnit = 0x52E,
    MDIActivateFeatures = 0x52F,
    MDIUndefineString = 0x530,
    MDIManualCompile = 0x531,
    MDILineHost = 0x532,
    MDIRefresh = 0x533,
    MDIOnLineIndicator = 0x534,
    MDIMaximizeDefinitionViewWhenItIsDisplayed = 0x535,
    MDITreeView = 0x536,
    MDIDefinitionView = 0x537,
    MDIManageManualCompilePermissions = 0x538,
    MDIShowHistory = 0x539,
    MDIShowDiagnostics = 0x53A,
    MDITree = 0x53B,
    MDIAssignmentStuff = 0x53C,
    MDIOwnerList = 0x53D,
    MDIStrings = 0x53E,
    MDICommands = 0x53F,
    MDIAdvancedOptions = 0x540,
    MDIRenameNode = 0x541,
    MDIMoveNode = 0x542,
    MDISearchTree = 0x543,
    MDIFilterTree = 0x544,
    MDIExportTree = 0x545,
    MDIImportTree = 0x546,
    MDIViewAlarms = 0x547,
    MDIAcknowledgeAlarms = 0x548,
    MDIClearAlarms = 0x549,
    MDIConfigureAlarms = 0x54A,
    MDIViewUsers = 0x54B,
    MDICreateUser = 0x54C,
    MDIEditUser = 0x54D,
    MDIDeleteUser = 0x54E,
    MDICreateProfile = 0x54F,
    MDIEditProfile = 0x550,
    MDIDeleteProfile = 0x551,
    MDIAssignProfile = 0x552,
    MDIManageProtectedProfiles = 0x553,
    MDIImportDatabase = 0x554,
    MDIExportDatabase = 0x555,
    MDIViewLog = 0x556,
    MDIExportLog = 0x557,
    MDIEditSystemSettings = 0x558,
    MDIViewSystemSettings = 0x559,
    MDIViewTools = 0x55A,
    MDICreateTool = 0x55B,
    MDIViewToolDetails = 0x55C,
    MDISearchTools = 0x55D,
    MDIEditTool = 0x55E,
    MDIDeleteTool = 0x55F,
    MDIImportTools = 0x560,
    MDIExportTools = 0x561,
    MDICalibrateTool = 0x562,
    MDIRetireTool = 0x563,
    MDIRestoreTool = 0x564,
    MDIViewToolHistory = 0x565,
    MDIPrintToolReport = 0x566,
    MDIEditToolLimits = 0x567,
    MDIResetToolCounter = 0x568,
    MDIAdjustToolCounter = 0x569,
    MDIOverrideToolLock = 0x56A,
    MDIViewReports = 0x56B,
    MDICreateReport = 0x56C,
    MDIEditReport = 0x56D,
    MDIDeleteReport = 0x56E,
    MDIScheduleReport = 0x56F,
    MDIEditReportTemplates = 0x570,
    MDIViewArea = 0x571,
    MDIViewSegment = 0x572,
    MDIViewUnit = 0x573,
    MDIRenameArea = 0x574,
    MDIViewGroup = 0x575,
    MDIViewInput = 0x576,
    MDIViewStep = 0x577,
    MDIRenameSegment = 0x578,
    MDIRenameUnit = 0x579,
    MDIViewRecipe = 0x57A,
    MDIViewChildrenInRecipe = 0x57B,
    MDIEditInput = 0x57C,
    MDIViewOwnerList = 0x57D,
    MDIViewStrings = 0x57E,
    MDIViewCommands = 0x57F,
    MDIViewCommandParameters = 0x580,
    MDIViewFlagStates = 0x581,
    MDIViewCommandHistory = 0x582,
    MDIViewCommandStatus = 0x583,
    MDIViewComponents = 0x584,
    MDIViewFeatures = 0x585,
    MDIViewStringDetails = 0x586,
    MDIViewTargetStrings = 0x587,
    MDIViewToolpartStrings = 0x588,
    MDIEditString = 0x589,
    MDIViewStringFlags = 0x58A,
    MDIViewStringHistory = 0x58B,
    MDIViewStringStatus = 0x58C,
    MDIEditStringFlags = 0x58D,
    MDIRenameString = 0x58E,
    MDISearchStrings = 0x58F,
    MDIFilterStrings = 0x590,
    MDIRenameCommand = 0x591,
    MDIEditCommand = 0x592,
    MDIActivateComponents = 0x593,
    MDIViewDeactivatedComponents = 0x594,
    MDIViewDeactivatedFeatures = 0x595,
    MDIViewUnitStatus = 0x596,
    MDIViewAreaStatus = 0x597,
    MDIViewSegmentStatus = 0x598,
    MDIViewGroupStatus = 0x599,
    MDIViewInputStatus = 0x59A,
    MDIViewStepStatus = 0x59B,
    MDIViewCompileStatus = 0x59C,
    MDIViewConnectionStatus = 0x59D,
    MDIExportConfiguration = 0x59E,
    viewToolsLocal = 0x59F,
    editProfiles = 0x5A0,
    AdministerProfiles = 0x5A1,
    None = 0x5A2,
    EmployeeDetails = 0x5A3,
    ViewGroups = 0x5A5,
    LocationWorkIssueAllowed = 0x5A6,
    VerifyLocations = 0x5A7,
    ManageProfiles = 0x5A8,
    GrantProfile = 0x5A9,
    AddUser = 0x5AA,
    StateChanging_Unlock = 0x5AB,
    StateChanging_Unlock_Finish = 0x5AC,
    RemoteSupportAccess = 0x5AD,
    WriteEmployee = 0x5AE,
    WriteTempBadge = 0x5AF,
    ViewEmployee = 0x5B0,
    Developer = 0x5B1,
    CourierModeAllowed = 0x5B2,
    DropOffForOthers = 0x5B3,
    SelfServiceAllowed = 0x5B4,
    CanReturnIssuedToolsForOtherEmployees = 0x5B5,
    DropOffAllowed = 0x5B6,
    CanCreateBags = 0x5B7,
    ToolVerificationAllowed = 0x5B8,
    CourierAssistAllowed = 0x5B9,
    SystemSetup = 0x5BA,
    DeviceMaintenance = 0x5BB,
    DeviceSettings = 0x5BC,
    MaintenanceUseRT = 0x5BD,
    TechsOnly = 0x5BE,
    ToolTest = 0x5BF,
    Calibration = 0x5C0,
    ServiceScan = 0x5C1,
    OverrideIssueRules = 0x5C2,
    MasterAccess = 0x5C3,
    Elevated = 0x5C4,
    NoAccess = 0x5C5,
    ManageDatetime = 0x5C6,
    AdminModeMenu = 0x5C7,
    OperatorModeMenu_IT = 0x5C8,
    OperatorModeButton_Volume = 0x5C9,
    OperatorModeMenu_ChangeServiceConnection = 0x5CA,
    ReceiptPrinter = 0x5CB,
    PortalCategory2 = 0x5CC,
    SignOutAnotherUsersSession = 0x5CD,
    OperatorModeMenu_Diagnostics = 0x5CE,
    AddEditPrinters = 0x5CF,
    TransferFiles = 0x5D0,
    NetworkSetupSupervisor = 0x5D1,
    AutomationsTab = 0x5D2,
    EDIT_ADMIN_COLLECTIONS = 0x5D3,
    MANAGE_ADMIN_COLLECTIONS = 0x5D4,
    MANAGE_TOOL_CERTS = 0x5D5,
    ADD_CERTIFICATIONS = 0x5D6,
    EDIT_EMPLOYEE = 0x5D7,
    EditEmployees = 0x5D8,
    AddEmployees = 0x5D9,
    ImportData = 0x5DA,
    Manager = 0x5DB,
    PullingStation = 0x5DC,
    StorageLocation = 0x5DD,
    UserTools = 0x5DE,
    DisplayEmployees = 0x5DF,
    EditGroup = 0x5E0,
    AddEditGroupInfo = 0x5E1,
    EditGroupHomeLoc = 0x5E2,
    GroupsAdd = 0x5E3,
    GroupsFullAccess = 0x5E4,
    GroupsViewAccess = 0x5E5,
    SETTINGS_WRITE = 0x5E6,
    PERM_ADD_AUDIT_TYPE = 0x5E7,
    HubEditAuditTypes = 0x5E8,
    StorageEditAuditTypes = 0x5E9,
    ToolBinEditAuditTypes = 0x5EA,
    FavoriteAdd = 0x5EB,
    EditCompanyConfiguration = 0x5EC,
    EditWorkArea = 0x5ED,
    EditToolCrib = 0x5EE,
    EditTag = 0x5EF,
    CreateGroup = 0x5F0,
    CreateOrgLocation = 0x5F1,
    CreateWorkplace = 0x5F2,
    EditLocationChildren = 0x5F3,
    EditLocationSiblings = 0x5F4,
    ViewLocations = 0x5F5,
    CanAddTemplates = 0x5F8,
    LocationViewSub_LockerHubsTask = 0x5F9,
    Modify = 0x5FC,
    LocationToolControlAccess = 0x5FD,
    EditToolQuantityMonitors = 0x5FE,
    CanSelectForConfigHistoryView = 0x5FF,
    WorkLocationNameSet = 0x600,
    WorkLocationUpdate = 0x601,
    RepairsOnlyParent = 0x602,
    ToolCrudParent = 0x603,
    WorkOrderWhiteListUpdate = 0x604,
    CAN_ADD_CATEGORIES = 0x606,
    CAN_ADD_TOOLS = 0x607,
    MaintenanceTypeAddDelete = 0x608,
    ToolModify = 0x609,
    Add_Edit_Master_Tools = 0x60A,
    GenuineToolView = 0x60B,
    Add_Edit_Units = 0x60C,
    Add_Units = 0x60D,
    CanVerifyWithoutSecondBadge = 0x60E,
    CanVerifyMultiUser = 0x60F,
    VerificationAddDelete = 0x610,
    CanEditVerifications = 0x611,
    EditAuthentication = 0x612,
    EditDeviceAccess = 0x613,
    ToolSettings_SmtpServer = 0x614,
    ToolDisplayFormatting = 0x615,
    ToolSettings_UserDefinedFields = 0x616,
    DeviceAdminPerform = 0x617,
    EmployeeGiveToolPerform = 0x618,
    ToolStatusUpdatePerform = 0x619,
    ViewTools = 0x61A,
    LOG_TRANSACTION = 0x61B,
    LOG_EVENT_OTHER = 0x61C,
    LOG_ACCESS_DENIED = 0x61D,
    TesterOperation = 0x61E,
    Customizable_Reports_Share = 0x61F,
    Customizable_Reports_Schedule = 0x620,
    Update_employee = 0x621,
    Conditions_master_tool = 0x622,
    Update_tool = 0x623,
    Update_location_update = 0x624,
    Update_master_tool_categories = 0x625,
    Update_tool_home_location = 0x626,
    Update_master_tool_update_master = 0x627,
    Conditions_employee = 0x628,
    Conditions_group = 0x629,
    Conditions_location = 0x62A,
    Conditions_tool = 0x62B,
    Update_location_update_owned = 0x62C,
    Group_edit_limited__edit = 0x62D,
    Notifications = 0x62E,
    ScanEmployeesTraine = 0x62F,
    UpdateToolInstanceInformation = 0x630,
    Add_Tools = 0x631,
    Modify_Tools = 0x632,
    CreateLocation = 0x633,
    TransferBetweenAssignedLocations = 0x634,
    EditLocation = 0x635,
    CreateLocationGeneric = 0x636,
    EditLocationGeneric = 0x637,
    ToolsView = 0x638,
    ToolIssue = 0x63C,
    RECEIVE_DELIVERED_TOOLS = 0x63D,
    DELIVER_TOOLS = 0x63E,
    PocketFeaturesAdmin = 0x63F,
    Importer_UpdateMasterToolSigConsts = 0x640,
    ImportToolData_ToolMaintenanceUpdate_14 = 0x641,
    ToolHomeLocationConfig = 0x642,
    EditGroupMembers = 0x643,
    TransferToolsFromTo = 0x644,
    ToolsCheckout = 0x645,
    EditGuis = 0x646,
    ApproveAudit = 0x649,
    AllowedToBeReleasedTransactions = 0x64A,
  }
}
