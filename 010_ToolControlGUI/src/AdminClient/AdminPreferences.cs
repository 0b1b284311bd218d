/*
 * Holds the admin client's serializable preferences (language, in-memory database choice, service
 * connections, local file servers and printers), with defaults set by the constructor, and renders
 * them as multi-line log text.
 */
using System.Collections.Generic;
using System.Text;
using ToolControlSystem.Enums;

namespace ToolControlGUI.AdminClient
{
    [System.Serializable]
    public class AdminPreferences
    {
        public AdminPreferences()
        {
            // set default preferences
            Language = Languages.English;
            StoreDatabaseInMemory = true;
            // Lists start empty rather than null, though LogInfo still tolerates null lists
            // assigned later through the public setters.
            ServiceOptions = new List<AdminServiceConnectionInfo>();
            LocalFileServers = new List<string>();
            Printers = new List<GuiShared.Printers.PrinterConfig>();
        }

        #region Save Serialize Data

        public Languages Language { get; set; }

        public bool StoreDatabaseInMemory { get; set; }

        public List<AdminServiceConnectionInfo> ServiceOptions { get; set; }

        public List<string> LocalFileServers { get; set; }

        public List<GuiShared.Printers.PrinterConfig> Printers { get; set; }

        /// <summary>
        /// Writes a heading line for each section even when its list is null or empty, so the
        /// output always shows all three section labels.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("AdminPreferences");
            sb.AppendLine($"{nameof(Language)} = {Language}; ");
            sb.AppendLine($"{nameof(StoreDatabaseInMemory)} = {StoreDatabaseInMemory}; ");
            sb.AppendLine("ServiceOptions: ");
            if (ServiceOptions != null)
            {
                foreach (var option in ServiceOptions)
                {
                    sb.AppendLine(option.LogInfo());
                }
            }
            sb.AppendLine("LocalFileServers: ");
            if (LocalFileServers != null)
            {
                foreach (var server in LocalFileServers)
                {
                    sb.AppendLine(server);
                }
            }
            sb.AppendLine("Printers: ");
            if (Printers != null)
            {
                foreach (var server in Printers)
                {
                    // Each printer is logged by name and type only; other fields of PrinterConfig
                    // are left out.
                    sb.AppendLine($"{server.Name} {server.Type}");
                }
            }
            return sb.ToString();
        }

        #endregion
    }
}
