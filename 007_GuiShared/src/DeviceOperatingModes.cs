/*
 * Lists the modes a device can operate in, from Normal to low-power idle.
 */
namespace GuiShared
{
    public enum DeviceOperatingModes { Normal, DrawerTraining, Calibration, Audit, Configuration, Diagnostics,
        ServiceConnectionDiagnostics, IdleLowPower}
}
