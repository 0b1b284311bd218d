/*
 * Picks one behavior per value. This is not a Flags enum, so InfoOnly (0, the default) through
 * ReadOnly (7) cannot be combined.
 */
namespace ToolControlSystem.Enums
{
    //***************************************************************************
    [System.ComponentModel.TypeConverter(typeof(LocalizedEnumConverter))]
    public enum StatusTypeBehaviors
    {
        InfoOnly,
        ManagedOutOfBox,
        Warning,
        Alert,      
        requestOut,
        blockSetClears,
        onRentalReport,
        ReadOnly,
    }//enum
}//namespace
