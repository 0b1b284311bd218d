/*
 * Tool change updater fields that an import column can be mapped onto.
 */
namespace ToolControlGUI.Tools.Importer.ToolChangeUpdater
{
    public enum MkmToolFieldUpdaterImportMappableFields
    {
        ItemNumber, DrawerNumber, ToolInFoam, CustomerId, SerialNumber, Tag
    }
}
