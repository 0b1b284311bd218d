/*
 * Tool maintenance fields that an import column can be mapped onto.
 */
namespace ToolControlGUI.Tools.ToolMaintenances
{
    public enum ToolMaintenanceImportMappableFields
    {
        ToolId, DueDate, MaintenanceLastDate
    }
}
