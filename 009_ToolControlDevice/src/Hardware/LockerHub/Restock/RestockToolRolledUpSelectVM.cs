/*
 * Shows restock candidates grouped by master tool, one option per tool type, each labelled with
 * how many compartments it covers. The user's choice goes back through the callback: the group's
 * tool displays when one is picked, or null on cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Tools;
using ToolControlGUI;
using ToolControlGUI.Tools.DisplayClasses;

namespace ToolControlDevice.Hardware.LockerHub.Restock
{
    public class RestockToolRolledUpSelectVM : AbstractToolDisplayRollupSelectVM<ToolDisplayRollupSelectCallback>
    {
        private readonly Action<List<ToolDisplay>> mCallback;

        public RestockToolRolledUpSelectVM(string userInstructions, List<ToolDisplay> toolDisplays, IDeviceInfo deviceInfo,
            Action<List<ToolDisplay>> callback, int inactivityTimeoutSeconds) : base(userInstructions,
            toolDisplays, deviceInfo, inactivityTimeoutSeconds)
        {
            mCallback = callback;
        }

        protected override List<ToolDisplayRollupSelectCallback>
            BuildOptions(List<ToolDisplay> toolDisplays)
        {
            // Tools with no compartment are dropped before grouping. For example, three empty
            // compartments of one tool type become a single option with a count of 3.
            return toolDisplays.Where(td => td.CompartmentInfo != null).GroupBy(td => td.MasterTool.Id)
                .Select(g => new ToolDisplayRollupSelectCallback(g.ToList(), mDeviceInfo, SelectCallback, $"{ToolControlSystem.LocalizedText.GUIStrings.RestockQtyLabel}: {g.Count()}")).ToList();
        }

        private void SelectCallback(ToolDisplayRollup selectedItem)
        {
            OnFinished();
            // A null selection passes null on, which the caller treats as nothing selected.
            mCallback?.Invoke(selectedItem?.ToolDisplays);
        }

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            mCallback?.Invoke(null);
        }
    }
}
