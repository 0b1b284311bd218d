using ToolControlSystem.Enums;

namespace GuiShared.Device.Hardware.Interfaces
{
    /// <summary>
    /// Permissions that decide steps of a device login, as indexes into the employee's combined
    /// permission array (which is indexed by Permissions).
    /// </summary>
    public enum LoginPermissionType
    {
        IssuedToolsLockoutOverride = Permissions.DeviceAccessWithMultipleDeviceIssuedTools,
        BioInformationRequest = Permissions.DeviceBypassBiometricScan,
    }
}
