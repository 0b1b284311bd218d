/*
 * Names the master tool fields that a spreadsheet import column can be mapped onto.
 */
namespace ToolControlGUI.MasterTools
{
    public enum MasterToolFieldUpdaterImportMappableFields
    {
        MasterToolId, PartNumber, Description
    }
}
