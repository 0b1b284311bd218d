using System;
using System.Runtime.Serialization;
using System.Text;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// This class is used to pass single compartment updates to the DB.
    /// SaveCompartments has been refactored to expect only WcfCompartment input -
    /// args retain legacy names to minimize changes in downstream code.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfCompartmentUpdate : WcfCompartment
    {
        //Empty constructor for serialization
        private WcfCompartmentUpdate() { }

        /// <summary>
        /// IsDeleting defaults to false, so a plain construction means an upsert.
        /// </summary>
        public WcfCompartmentUpdate(int id, int locationId,
                                    CompartmentTypes type, int compartmentNumber,
                                    int? toolId = null, bool isDeleting = false)
            : base(id, locationId, type, compartmentNumber, toolId)
        {
            IsDeleting = isDeleting;
        }

        /// <summary>
        /// Copies the base fields; the compartment passed in must not be null.
        /// </summary>
        public WcfCompartmentUpdate(WcfCompartment compartment, bool isDeleting = false) :
            this(compartment.ID, compartment.LocationID, compartment.Type, compartment.CompartmentNumber, compartment.ToolID, isDeleting)
        {
        }

        /// <summary>
        /// Used to clone a copy of a WcfCompartmentUpdate, used by SaveCompartments to produce wcfCompartmentUpdatedTranslated.
        /// </summary>
        public WcfCompartmentUpdate Clone() =>
            new WcfCompartmentUpdate(ID, LocationID, Type, CompartmentNumber, ToolID, IsDeleting);

        /// <summary>
        /// Alternate constructor for creating a null/terminator WcfCompartmentUpdate at the end of an array being passed to SaveCompartments.
        /// </summary>
        public WcfCompartmentUpdate(int locationId) : this(-1, locationId, CompartmentTypes.FlexHub_Inventory, DELETE_ALL_COMPARTMENT_NUMBER_SENTINEL, null, true)
        { }

        /// <summary>
        /// Marks this update as a removal of the compartment instead of an upsert.
        /// </summary>
        [DataMember]
        [ExcludeFromMatchTest]
        public bool IsDeleting { get; set; }

        /// <summary>
        /// Non-serialized helper property to indicate, when true, the SaveCompartments function should
        /// clear out all the compartments at a specified CabinetStackAddress and CabinetColumnQuadAddress.
        /// </summary>
        [ExcludeFromMatchTest]
        public bool ClearAllPreviousItems => (CompartmentNumber == DELETE_ALL_COMPARTMENT_NUMBER_SENTINEL);

        /// <summary>
        /// Adds the delete flag after the base fields, so compartment logs keep the same prefix.
        /// </summary>
        public override string LogInfo()
        {
            StringBuilder sb = new StringBuilder(base.LogInfo());
            sb.Append($"{nameof(IsDeleting)} = {IsDeleting}; ");

            return sb.ToString();
        }
    }
}
