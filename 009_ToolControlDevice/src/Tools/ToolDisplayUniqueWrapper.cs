namespace ToolControlDevice.Tools
{
    using ToolControlGUI.Tools.DisplayClasses;
    using ToolControlSystem;
    using ToolControlSystem.DisplayClasses;
    using ToolControlSystem.LocalizedText;
    using System.Text;

    /// <summary>
    /// Wrapper for a Tool Display to use as a data template for a
    /// list view which only allows you to display the same tool once.
    /// All tools with the same data (using the defined Unique Data)
    /// will be wrapped in the same instance of <see cref="ToolDisplayUniqueWrapper"/>
    /// thereby limiting that tool to being displayed in a ListView only once.
    /// </summary>
    public class ToolDisplayUniqueWrapper
    {
        /// <summary>
        /// Initializes a new <see cref="ToolDisplayUniqueWrapper"/>, using a 
        /// tool together with some unique test which qualifies the tool as unique
        /// for display purposes.
        /// </summary>
        /// <param name="tool"></param>
        /// <param name="uniqueString"></param>
        public ToolDisplayUniqueWrapper(ToolDisplay tool, string uniqueString)
        {
            // The wrapper holds a single tool reference even though many identical tools may share
            // its UniqueData, so Tool is only a representative of the group.
            Tool = tool;
            UniqueData = uniqueString;
        }

        /// <summary>
        /// Gets the tool being displayed
       /// </summary>
        public ToolDisplay Tool { get; }

        /// <summary>
        /// Gets the string which uniquely identifies each
        /// instance of this wrapper.
        /// </summary>
        public string UniqueData { get; }

        /// <summary>
        /// Gets unique description about a tool as it exists in the
        /// "cabinet" . By default, the unique data is:
        /// <list type="bullet">
        /// <item>The tool's customer id (if the tool has one)</item>
        /// <item>The tool's serial number (if the tool has one)</item>
        /// <item>User defined field 1 value (if the tool has one, along with a title for the field)</item>
        /// <item>User defined field 2 value (if the tool has one, along with a title for the field)</item>
        /// <item>All information about the active maintenance
        /// (empty-bin quantity and percent-left for expendables, and percent-left and minutes-remaining for disposables)</item>
        /// <item>If the tool has open statuses attached, a static message.
        /// (This is _not_ intended to list the open statuses, just indicating that the tool has open
        /// statuses.)</item>
        /// </list>
        /// </summary>
        /// <param name="tool"></param>
        /// <returns></returns>
        public static string GetUniqueData(ToolDisplay tool)
        {
            // Each fact goes on its own line, and absent facts add nothing, so two tools with the
            // same non-empty fields produce equal strings and land in the same wrapper.
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(tool.ToolInfo.CustomerID))
            {
                builder.AppendLine($"{GUIStrings.CustomerIdAbbreviation}: {tool.ToolInfo.CustomerID}");
            }

            if (!string.IsNullOrWhiteSpace(tool.ToolInfo.SerialNumber))
            {
                builder.AppendLine($"{GUIStrings.SerialNumberAbbreviation}: {tool.ToolInfo.SerialNumber}");
            }
            // A user field counts only when both its value and its title are present; a value
            // without a title is left out and does not separate otherwise identical tools.
            if (!string.IsNullOrWhiteSpace(tool.ToolInfo.User01) && !string.IsNullOrWhiteSpace(tool.UserDefinedFieldTitle01))
            {
                builder.AppendLine($"{tool.UserDefinedFieldTitle01}: {tool.ToolInfo.User01}");
            }

            if (!string.IsNullOrWhiteSpace(tool.ToolInfo.User02) && !string.IsNullOrWhiteSpace(tool.UserDefinedFieldTitle02))
            {
                builder.AppendLine($"{tool.UserDefinedFieldTitle02}: {tool.ToolInfo.User02}");
            }

            // Maintenances are appended in collection order, so the same maintenances listed in a
            // different order give a different string and split the group.
            foreach (ToolMaintenanceDisplay maintenance in tool.ToolMaintenances)
            {
                builder.AppendLine(maintenance.ToDisplayString());
            }

            // Only the presence of open statuses is recorded, so tools with different open
            // statuses still group together as long as both have at least one.
            if (tool.ToolStatusesCollection.Count > 0)
            {
                builder.AppendLine($"  tool statuses:");
            }
            // Trim removes the trailing line break left by AppendLine; a tool with none of these
            // facts yields an empty string and groups with every other such tool.
            return builder.ToString().Trim();
        }

    }
}
