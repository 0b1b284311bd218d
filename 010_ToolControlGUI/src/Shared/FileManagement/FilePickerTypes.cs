/*
 * Kinds of file a file picker can offer, from images and spreadsheets to licenses, updates, foam
 * files, PDF and text.
 */
namespace ToolControlGUI.Shared.FileManagement
{
    public enum FilePickerTypes
    {
        All,
        Image,
        Spreadsheet,
        License,
        SoftwareUpdate,
        Diagnostics,
        FoamFile,
        LegacyDeviceImportData,
        LegacyServiceImportData,
        RfIdeasBadgeFormatFile,
        Pdf,
        Txt
    }
}
