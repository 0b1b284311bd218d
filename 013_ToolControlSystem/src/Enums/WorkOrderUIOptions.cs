/*
 * Work order UI styles, implicitly numbered 0 to 2 and shown through their own converter.
 * ScanProgressBar is the default.
 */
namespace ToolControlSystem.Enums
{
    //***************************************************************************
    [System.ComponentModel.TypeConverter(typeof(WorkOrderUiOptionsLocalizedEnumConverter))]
    public enum WorkOrderUiOptions
    {
        ScanProgressBar,
        TouchScreen10Key,
        TouchScreenFull,
    }//enum
}//namespace
