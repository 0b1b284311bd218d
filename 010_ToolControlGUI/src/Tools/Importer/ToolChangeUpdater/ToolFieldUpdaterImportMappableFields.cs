/*
 * Tool fields that a tool change updater import column can be mapped onto.
 */
namespace ToolControlGUI.Tools.Importer.ToolChangeUpdater
{
    public enum ToolFieldUpdaterImportMappableFields
    {
        ToolId, CustomerId, SerialNumber, Tag
    }
}
