/*
 * Builds a list of tower displays, one per expected tower. All non-flex-hub compartments are read
 * in a single database pass, then grouped by their tambour device number into each tower's column
 * displays.
 */
using System.Collections.Generic;
using System.Linq;
using Database;
using System.Data.Common;
using Database.Getters;
using ToolControlGUI.Tools.DisplayClasses;
using GuiShared;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    public class TowerDisplay
    {
        public int DeviceIndex { get; set; }
        public List<ColumnDisplay> Columns { get; set; }

        public static List<TowerDisplay> TowerDisplayBuilder(IDisplayManagerBase info, List<ToolDisplay> assignedTools, int expectedTowers)
        {
            List<WcfCompartment> compartments;
            using (DbConnection connection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                connection.Open();
                // Flex-hub compartment numbers are dropped, so only tambour compartments are
                // grouped.
                compartments =
                    (from c in new WcfCompartmentGetter(connection).GetAll()
                     where !WcfCompartment.IsCompartmentNumberFlexHub(c.CompartmentNumber)
                     select c).ToList();
            }

            List<TowerDisplay> displays = new List<TowerDisplay>();
            // Tower indices run from 0 to expectedTowers - 1. A tower with no matching
            // compartments still gets an entry, with columns built from an empty list.
            for (int t = 0; t < expectedTowers; t++)
            {
                displays.Add(new TowerDisplay()
                {
                    DeviceIndex = t,
                    Columns = ColumnDisplay.RotaryTambourDisplayBuilder(
                        (from c in compartments where WcfCompartment.GetTambourDeviceNumber(c.CompartmentNumber) == t select c).ToList(), t, assignedTools)
                });
            }

            return displays;
        }
    }
}
