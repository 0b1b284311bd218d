/*
 * Andon light mode for a status type: None is the zero default, then Solid or Blink, each shown
 * localized.
 */
namespace ToolControlSystem.Enums
{
    //***************************************************************************
    [System.ComponentModel.TypeConverter(typeof(LocalizedEnumConverter))]
    public enum StatusTypeAndonCustomBehaviors
    {
        None,
        Solid,
        Blink      
    }//enum
}//namespace
