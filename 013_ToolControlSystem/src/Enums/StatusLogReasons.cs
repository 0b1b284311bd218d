namespace ToolControlSystem.Enums
{
    //***************************************************************************
    public enum StatusLogReasons
    {
        /// <summary>
        /// Implicit values from 0; append new reasons at the end so stored values keep their
        /// meaning.
        /// </summary>
        Normal,
        NotConfirmedReturnForOtherUser,
        NotConfirmedToolInfo,
        NotConfirmedNoTagScan,
        NotApplicable,
        ToolConfirmOthersToolNo,
        ToolConfirmInformationNo,
        ToolConfirmScanNo,
        None,
        AutomatedMaintenanceEventGenerator,
        NotSelected,
        ReturnOtherUserTool,
        WrongSlotMultipleChoice,
        Manual,
        Generic,
        NotSupplied,
    }//enum
}//namespace
