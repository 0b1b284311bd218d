/*
 * Moves compartments, together with their compartment event, from one ID to another on a device
 * database. Remap deletes the rows under the local ID and re-adds them under the new one.
 * RemapAllToLocalIdRange uses Remap to move every compartment whose ID is at or above the local
 * reserved limit to a free local ID.
 */
using Database.Getters;
using ToolControlSystem.Wcf;
using System.Data.Common;

namespace Database.Update
{
    /// <summary>
    /// We only remap the compartments and compartment events, because it is the only relation that has a foreign key as
    /// primary key, and which can potentially have conflicts.
    /// </summary>
    public class CompartmentDeviceRemapper
    {
        private readonly WcfCompartmentGetter mCompartmentGetter;
        private readonly WcfCompartmentEventGetter mCompartmentEventGetter;
        private readonly CompartmentDb mCompartmentDb;
        private readonly CompartmentEventDb mCompartmentEventDb;

        public CompartmentDeviceRemapper(DbConnection dbConnection)
        {
            this.mCompartmentGetter = new WcfCompartmentGetter(dbConnection, null, null);
            this.mCompartmentEventGetter = new WcfCompartmentEventGetter(dbConnection, null, null);
            // Built without identity keys, so Add inserts each compartment under the exact ID set
            // on it.
            this.mCompartmentDb = new CompartmentDb(dbConnection, false, true);
            this.mCompartmentEventDb = new CompartmentEventDb(dbConnection);
        }

        public void Remap(WcfCompartmentSyncData remap)
        {
            // Equal IDs mean nothing to move. If the target ID is already taken, the call throws
            // before changing anything.
            if (remap.Compartment.ID != remap.LocalCompartmentID)
            {
                if (mCompartmentGetter.GetByPrimaryKey(remap.Compartment.ID) != null)
                {
                    throw new System.NotImplementedException("Remapping compartment conflicts not handled yet");
                }
                
                // Compartment does not exist, we can do this in one go.
                WcfCompartmentEvent compartmentEvent = mCompartmentEventGetter.GetByPrimaryKey(remap.LocalCompartmentID);
                // The event is keyed by compartment ID, so it is removed before its compartment
                // and re-added only once the compartment exists under the new ID. Example: moving
                // local 12 to 7 deletes event 12 and compartment 12, adds compartment 7, then adds
                // the event with CompartmentID 7.
                if (compartmentEvent != null)
                {
                    mCompartmentEventDb.Delete(compartmentEvent.CompartmentID);
                }
                
                mCompartmentDb.Delete(remap.LocalCompartmentID);

                mCompartmentDb.Add(remap.Compartment);

                if (compartmentEvent != null)
                {
                    compartmentEvent.CompartmentID = remap.Compartment.ID;
                    mCompartmentEventDb.Add(compartmentEvent);
                }
            }
        }

        public void RemapAllToLocalIdRange()
        {
            foreach (WcfCompartment compartment in mCompartmentGetter.GetAll())
            {
                if (compartment.ID >= TableCreation.LOCAL_RESERVED_ID_LIMIT)
                {
                    // The old ID is kept because Remap needs it to find the stored rows after
                    // compartment.ID has been overwritten.
                    int previousId = compartment.ID;
                    compartment.ID = mCompartmentGetter.GetNextAvailableLocalId();

                    Remap(new WcfCompartmentSyncData(compartment, previousId));
                }
            }
        }
    }
}
