/*
 * Updates time sync status for a named service into a diagnostics monitor, returning a bool.
 */
using GuiShared.Diagnostics;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
    public interface IServiceTimeSyncer
    {
        bool UpdateTimeSyncStatus(string serviceName, DiagnosticTestMonitor baseMonitor);
    }
}
