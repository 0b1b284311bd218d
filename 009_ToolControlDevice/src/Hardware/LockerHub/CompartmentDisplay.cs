using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub
{
    /// <summary>
    /// Combines setup information with database info (like Tool ID)
    /// </summary>
    public class CompartmentDisplay
    { 
        public CompartmentDisplay(FxModuleItem module, WcfCompartment compartment)
        {
            Module = module;
            Compartment = compartment;
        }


        public WcfCompartment Compartment { get; set; }
        public FxModuleItem Module { get; set; }

        public bool IsDeliveryCandidate()
        {
            // A module address of zero or less is never a delivery candidate.
            return Module.ItemType.IsDeliveryCandidate() && Compartment?.Type == CompartmentTypes.FlexHub_Inventory && Module.Address > 0;
        }

        public bool IsEmptyInventoryCompartment()
        {
            // An empty inventory compartment is a locker inventory compartment with no tool assigned.
            return Compartment != null && Compartment.Type == CompartmentTypes.FlexHub_Inventory && !Compartment.ToolID.HasValue;
        }
    }
}
