/*
 * Shuts down, or cancels a shutdown described by a ShutdownRequestInfo, returning a bool.
 */
using ToolControlSystem.Wcf;

namespace GuiShared
{
    public interface IShutdownHandler
    {
        void Shutdown();
        bool CancelShutdown(ShutdownRequestInfo shutdownRequestInfo);
    }
}
