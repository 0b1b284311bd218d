/*
 * Lists the kinds of application the shared GUI code can run as, from admin clients to diagnostics
 * tools.
 */
namespace GuiShared
{
    public enum ApplicationTypes
    {
        AdminClient,
        AdminClientLocalUser,
        SmartDevice,
        ToolCribManager,
        LockerHub,
        KeylessEntry,
        Portal,
        CameraFocus,
        ServiceConfig,
        TestCode,
        TxDiagnostics,
        LabProfiler
    }
}
