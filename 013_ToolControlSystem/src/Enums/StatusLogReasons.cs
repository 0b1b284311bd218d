/*
 * Reasons recorded with a status log entry. Values are implicit, from Normal at 0 to Generic at 8,
 * so reordering the members renumbers them.
 */
namespace ToolControlSystem.Enums
{
    //***************************************************************************
    public enum StatusLogReasons
    {
        Normal,
        NotConfirmedReturnForOtherUser,
        NotConfirmedToolInfo,
        NotConfirmedNoTagScan,
        AutomatedMaintenanceEventGenerator,
        NotSelected,
        WrongSlotMultipleChoice,
        Manual,
        Generic,
    }//enum
}//namespace
