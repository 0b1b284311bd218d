namespace ToolControlDevice.Hardware.Compartments
{
    /// <summary>
    /// Either a chosen compartment number with a null Result, or an abort with Result set and
    /// SelectedCompartmentNumber -1.
    /// </summary>
    public class CompartmentAddressSelection
    {
        public CompartmentAddressSelection(int selectedCompartmentNumber, bool validToChangeToDropoff, bool selectedByTool = false)
        {
            Result = null;
            SelectedCompartmentNumber = selectedCompartmentNumber;
            ValidToChangeToDropoff = validToChangeToDropoff;
            SelectedByTool = selectedByTool;
        }

        /// <summary>
        /// -1 marks no compartment selected; callers must check Result before using the number.
        /// </summary>
        public CompartmentAddressSelection(ToolControlSystem.ConditionInfo abortResult)
        {
            Result = abortResult;
            SelectedCompartmentNumber = -1;
            ValidToChangeToDropoff = false;
            SelectedByTool = false;
        }

        public ToolControlSystem.ConditionInfo Result { get; }
        public int SelectedCompartmentNumber { get; }
        public bool ValidToChangeToDropoff { get; }
        public bool SelectedByTool { get; }
    }
}
