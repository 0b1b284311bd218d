/*
 * Tool fields that a spreadsheet import column can be mapped onto, including parent references,
 * location, issue behavior, units and two user-defined fields.
 */
namespace ToolControlGUI.Tools.Importer
{
    public enum ToolImportMappableFields
    {
        PartNumber, CustomerID, Tag, ParentKey, Compartment, Description, Quantity, SerialNumber, UserDefinedField01, UserDefinedField02, Location, IssueBehavior, ParentReference, Units
    }
}
