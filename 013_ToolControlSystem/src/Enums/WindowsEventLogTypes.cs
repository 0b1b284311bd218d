/*
 * Names of the three standard Windows event logs, implicitly numbered 0 to 2.
 */
namespace ToolControlSystem.Enums
{
    //***************************************************************************
    public enum WindowsEventLogTypes
    {
        Application,
        System,
        Security
    }//enum
}//namespace
