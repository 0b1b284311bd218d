using System;

namespace ToolControlSystem.Enums
{
  public enum PendingUpdateTypes
  {
    // eight available starting at this number
    UserDefinedFields = 0x80,

    // note that deviceWhiteList id made obsolete (unused) and there was no white list migration performed for this version (7.4.0.0) so no device white lists will be migrated 
    WorkOrderWhiteList = 0xC0,

    /// <summary>
    /// Decimal equivalents are 256, 512 for LocationTemplate and 768 for LocalFileServer.
    /// </summary>
    LocationGeneric = 0x100, // add 256, super seeded by item update
    LocationTemplate = 0x200, // add 512, super seeded by item and header update
    LocalFileServer = 0x300, // add 768 for each pio workstation, super seeded by item and header update

    // eight available starting at this number
    Profile = 0x400,
    /// <summary>
    /// ProfilesGranting is 0x500, which is 0x100 above Profile.
    /// </summary>
    ProfilesGranting = 0x500,

    // seven and workspace locations available starting at this number
    Shift = 0x600,

    MaintenanceType = 0x700, // super seeds MaintenanceTypePeriod
    StatusType = 0x800,
    Certification = 0x900,

    // seven available starting at this number
    Unit = 0xA00, // super seeds UnitValue

    Verification = 0xB00,

    Location = 0xC00,
    /// <summary>
    /// AuditType (0xC40) sits 0x40 inside the Location block that starts at 0xC00.
    /// </summary>
    AuditType = 0xC40,

    // three available starting at this number
    Device = 0xC80,

    Group = 0xD00, // super seeds GroupMember

    // four available starting at this number
    Employee = 0xE00, // super seeds EmployeeBadge, EmployeeProfiles and EmployeeMaintenance

    MasterTool = 0xF00, // super seeds MasterToolKit
    /// <summary>
    /// MasterToolData is 0xF1E, which is 0xF00 + 30. MasterToolKit is 0xF3C (0xF00 + 60) and
    /// MasterToolParentChild is 0xF78 (0xF00 + 120).
    /// </summary>
    MasterToolData = 0xF1E,

    /// <summary>
    /// Kept at 0xF3C so that no new member reuses that value.
    /// </summary>
    [Obsolete("No longer used")]
    MasterToolKit = 0xF3C,

    MasterToolParentChild = 0xF78,

    // five available starting at this number for all objects, but won't be supporting per user
    DefaultTool = 0x1000,

    // multiple primary keys added, so super seeds everything else
    Parameters = 0x1100,

    ScheduledReport = 0x1200,
    DrawerTraining = 0x1280,
    PocketSignature = 0x12C0,
    /// <summary>
    /// DrawerData is 0x12D0, 0x10 above PocketSignature. The Tool block follows at 0x1300, which is
    /// 4864.
    /// </summary>
    DrawerData = 0x12D0,
    // eight and master tool quantity item available starting at this number
    Tool = 0x1300, // super seeds ToolVerification, ToolMaintenancePeriod,  ToolProfile, ToolIssuedEmployee, IssuedToolLocation, ToolAssignedEmployee and ToolCompartment 
    LocationContact = 0x1500, // super seeds LocationWorkLocation and LocationDevice
    LocationTree = 0x1600, // super seeds LocationFavorite and LocationOrganization
    LocationsFavorites = 0x1680,
    Session = 0x1700,

    ToolIssue = 0x1800, // super seeds ToolStatus and ToolQuantityChange
    ToolStatus = 0x1900, // super seeds ToolStatusSet
    ToolQuantityChange = 0x1A00,
    ToolMaintenanceChange = 0x1B00,
    ToolAssignedEmployeeChange = 0x1B80,
    ToolPocketChange = 0x1C00,

    Pocket = 0x1C80, // super seeds PocketMaintenancePeriod and Foam?
    BatteryStatus = 0x1D00, // super seeds HardwareBatteryCell
    KitToolChange = 0x1E00,

    // a subset of IssueRule and DeviceRestriction 
    ToolRelease = 0x1E1C,

    // 8 available starting at this number
    ToolRequest = 0x1E9C,
    /// <summary>
    /// ToolRequest is 0x1E9C, so ToolQuantityMonitor at 0x2000 leaves room for the eight noted
    /// above it.
    /// </summary>
    ToolQuantityMonitor = 0x2000,
    Compartment = 0x2080, // super seeds PocketCompartment & Item?
    Customizations = 0x2100,
    DrawerRoiScaling = 0x2200, // super seeds PocketRoi
    Category = 0x2300,
    Automation = 0x2380,
    IssueRule = 0x2400, // super seeds IssueRuleCriteria

    // 5 available starting at this number to extend the MobileCrib switch statement
    IssuedToolLocationRemote = 0x4000,
    /// <summary>
    /// The remote members step by 0x10 from 0x4000: 0x4000, 0x4010, 0x4020, 0x4030, 0x4040.
    /// </summary>
    IssuedToolEmployeeRemote = 0x4010,
    ToolStatusSetRemote = 0x4020,
    ToolStatusClearRemote = 0x4030,
    IssuedToolLocationClearRemote = 0x4040,
    RequestStatusUpdateTimeIn = 0x4048,
    RequestStatusUpdateAll = 0x4049,
    ToolDeviceRemoteStatusInRequest = 0x404C,
    ToolDeviceRemoteStatusOutRequest = 0x404D,
    ToolHome = 0x4050,
    LocationDeactivation = 0x4051,
    LocationsRoles = 0x4052,
    CustomLabels = 0x407B,
    FlexibleFields = 0x407C,
  }
}
