/*
 * Pushes locally queued compartment changes to the device service, then removes the queued
 * entries. Pending updates of type Compartment are matched by UpdateId against local compartment
 * numbers: matches become updates and unmatched IDs become deletions. Any service result whose ID
 * differs from the local compartment ID is remapped in the local database.
 */
using System.Collections.Generic;
using System.Linq;
using Database;
using Database.Getters;
using System.Data.Common;
using Database.Update;
using GuiShared.ServiceInterface;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared
{
    public class CompartmentPendingUpdateHandler
    {
        /// <summary>
        /// Sentinel UpdateId; when any pending entry carries it, one update for a whole location is
        /// sent instead of per-compartment changes.
        /// </summary>
        private const int FullCacheUpdate = -2;

        public static void Execute(DbConnection dbConnection, PendingUpdateDb pendingUpdateDb, IDeviceService service)
        {
            var compartments = new WcfCompartmentGetter(dbConnection).GetAll();
            var compartmentPendingUpdates =
                pendingUpdateDb.GetListOfAll().Where(pu => pu.UpdateType == ToolControlSystem.Enums.PendingUpdateTypes.Compartment).ToList();
            if (compartmentPendingUpdates.Any(cpu => cpu.UpdateId == FullCacheUpdate))
            {
                ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                {
                    // The location comes from the first pending compartment entry, whichever it
                    // is; only entries with the sentinel are deleted afterwards, so other pending
                    // compartment entries stay queued.
                    service.UpdateCompartment(new[] { new WcfCompartmentUpdate(compartmentPendingUpdates[0].LocationId) }.ToList());
                });

                compartmentPendingUpdates.Where(pu => pu.UpdateId == FullCacheUpdate).ToList().ForEach(pu => pendingUpdateDb.Delete(pu));
            }
            else
            {
                // Example: local compartment numbers 1 and 2 with pending IDs 2 and 5 give an
                // update for compartment 2 and a deletion for 5; deletions go ahead of updates in
                // a single call.
                var updates = compartments
                    .Where(c => compartmentPendingUpdates.Any(pu => pu.UpdateId == c.CompartmentNumber))
                    .Select(c => new WcfCompartmentUpdate(c, false))
                    .ToList();
                var deletes = compartmentPendingUpdates
                    .Where(pu => compartments.All(c => c.CompartmentNumber != pu.UpdateId)) // No compartment found with the update ID, hence it is being deleted
                    .Select(pu => new WcfCompartmentUpdate(pu.SecondaryId, pu.LocationId, CompartmentTypes.RotaryTambour_Inventory, pu.UpdateId, null, true))
                    .ToList();
                List<WcfCompartmentUpdate> resultingUpdates = null;
                ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                {
                    resultingUpdates = service.UpdateCompartment(deletes.Concat(updates).ToList());
                });

                // Each non-deleting result is paired with the local compartment of the same
                // number, and only pairs whose local ID differs from the service's ID are kept for
                // remapping.
                var remaps = resultingUpdates.Where(update => !update.IsDeleting)
                                             .Select(update => new WcfCompartmentSyncData(
                                                                   update,
                                                                   compartments.First(c => c.CompartmentNumber == update.CompartmentNumber).ID))
                                             .Where(sync => sync.LocalCompartmentID != sync.Compartment.ID)
                                             .ToList();

                if (remaps.Count > 0)
                {
                    var remapper = new CompartmentDeviceRemapper(dbConnection);
                    remaps.ForEach(remapper.Remap);
                }

                // Runs after the service call and remapping, so if either throws, the pending
                // entries are not deleted.
                compartmentPendingUpdates.ForEach(pu => pendingUpdateDb.Delete(pu));
            }
        }
    }
}
