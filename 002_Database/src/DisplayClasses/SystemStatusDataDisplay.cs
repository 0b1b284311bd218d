/*
 * Carries the counts shown on a system status display: devices online and offline, issued tools
 * and the users and devices holding them, issued-tool alerts, and managed tools.
 */
namespace Database.DisplayClasses
{
    public class SystemStatusDataDisplay
    {
        public int DevicesOnline { get; set; }
        public int DevicesOffline { get; set; }
        public int ToolsIssued { get; set; }
        public int UsersWithIssued { get; set; }
        public int DevicesWithIssued { get; set; }
        public int ToolsIssuedAlerts { get; set; }
        public int ToolsIssuedManagedOutOfBox { get; set; }
        public int ToolsManaged { get; set; }
    }
}
