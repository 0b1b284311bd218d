/*
 * Edits tool quantity monitors for a selected location. Monitors are fetched through DbSyncer for
 * the given id. ChangeSelection remembers the location id, while CreateNew clears it to -1, which
 * disables Add. Add opens a master tool picker and hands the chosen tool's id and the stored
 * location id to the base class.
 */
using Common;
using GuiShared;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;
using System.Collections.Generic;
using ToolControlGUI.MasterTools;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.ToolQuantityMonitors
{
    public class LocationsToolQuantityMonitorEditorVM : AbstractToolQuantityMonitorEditorVM
    {
        private int mSelectedLocationId;


        public LocationsToolQuantityMonitorEditorVM(IDisplayManagerInfo info) : base(info) { }

        protected override List<WcfToolQuantityMonitor> GetItems(int id)
        {
            // Returns whatever DbSyncer yields for the id, with no check on the stream interface,
            // unlike the master tool editor.
            return new DbSyncer(mInfo).SyncToolQuantityMonitors(id);
        }


        public override void ChangeSelection(int id, bool[] permissions)
        {
            mSelectedLocationId = id;
            base.ChangeSelection(id, permissions);
        }
        public override void CreateNew(int locationId, bool[] permissions)
        {
            // Setting -1 makes AddCommandCanExecute return false until a real location is
            // selected.
            mSelectedLocationId = -1;
            base.CreateNew(locationId, permissions);
        }


        protected override void AddCommandExecute()
        {
            // The location id is read when the picker calls back, not when it opens. A null pick
            // passes a null tool id on to the base.
            new MasterToolSelectorOverlayVM(mInfo, (x) => 
                OnNewSelectionPicked(mSelectedLocationId, x?.Id)).Launch();
        }


        protected override bool AddCommandCanExecute()
        {
            // Negative ids, including the -1 set by CreateNew, block Add before the base
            // permission check runs.
            if (mSelectedLocationId < 0) return false;
            return EditOrDeleteCommandCanExecute(mSelectedLocationId);
        }
    }
}
