/*
 * Adds database and selected service connection details to the display manager info.
 */
using ToolControlSystem.Wcf;

namespace ToolControlGUI.AdminClient {
    public interface IAdminInfo : IDisplayManagerInfo {
        WcfDbConnectionInfo DbConnectionInfo { get; }
        AdminServiceConnectionInfo SelectedServiceConnectionInfo { get; }
    }
}
