using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Compartments
{
    /// <summary>
    /// A non-null Result means the operation ended with that condition. NewInventoryBeingLoaded
    /// tells the caller whether to proceed with loading.
    /// </summary>
    public class CompartmentOperationSelection
    {
        public CompartmentOperationSelection(ToolControlSystem.ConditionInfo result, bool newInventoryBeingLoaded, CompartmentTypes newCompartmentType, bool deletingCompartment)
        {
            Result = result;
            NewInventoryBeingLoaded = newInventoryBeingLoaded;
            NewCompartmentType = newCompartmentType;
            DeletingCompartment = deletingCompartment;
        }

        public ToolControlSystem.ConditionInfo Result { get; }
        public bool NewInventoryBeingLoaded { get; }
        public CompartmentTypes NewCompartmentType { get; }
        public bool DeletingCompartment { get; }
    }
}
