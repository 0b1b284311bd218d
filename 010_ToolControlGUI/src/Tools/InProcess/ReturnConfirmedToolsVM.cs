/*
 * Shows a selection overlay of tools that the user confirmed and that sit at this device, so the
 * user can mark them as returned. Launch keeps only ToolDisplay items at the local device and
 * swaps each one for the matching crib-list entry. It then keeps only the tools that are issued,
 * and either opens the overlay or reports Continue straight away. When the user accepts,
 * SelectionCallback returns every chosen tool with ReturnAll(true).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Database.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using GuiShared;
using GuiShared.ViewModels;

namespace ToolControlGUI.Tools.InProcess
{
    public class ReturnConfirmedToolsVM : ToolSelectVM<ToolDisplay>
    {
        /// <summary>
        /// The title and choice labels, the candidates and SelectionCallback go to the base
        /// selector, and the finish callback is passed last.
        /// </summary>
        public ReturnConfirmedToolsVM(IDisplayManagerInfo info, 
                                      IEnumerable<ToolDisplay> toolReturnCandidates, Action<OverlayFinishTypes> onFinishedCallback)
            : base(info, GUIStrings.ReturnConfirmedTools, 
                   GUIStrings.NotReturning, GUIStrings.Returned, GUIStrings.Accept,
                   toolReturnCandidates, null, SelectionCallback, null, true, true, null, onFinishedCallback)
        {
        }

        private static void SelectionCallback(List<ToolDisplay> toolsToReturn)
        {
            // The base selector passes a null list when the user cancels, so only a non-null list
            // triggers any returns.
            if (toolsToReturn != null)
            {
                Log.Write($"User select {toolsToReturn.Count} tools to return");
                foreach (ToolDisplay td in toolsToReturn)
                    td.ReturnAll(true);
            }
            else
                Log.Write("User cancelled");
        }

        public static void Launch(IDisplayManagerInfo info, int localDeviceId,
                                  IEnumerable<IToolDisplay> confirmedToolList,
                                  IEnumerable<ToolDisplay> cribToolList,
                                  Action<OverlayFinishTypes> callback)
        {
            // Items that aren't ToolDisplay or belong to another device are dropped. The Id lookup
            // replaces each survivor with the crib list's instance. An Id missing from the crib
            // list gives null, which the IsIssued == true test removes with the tools that aren't
            // issued.
            List<ToolDisplay> toolReturnCandidates = 
                    confirmedToolList.Select(t => t as ToolDisplay)
                                     .Where(td => td != null && td.ToolInfo.DeviceLocationID == localDeviceId)
                                     .Select(td => cribToolList.FirstOrDefault(t => t.Id == td.Id))
                                     .Where(t => t?.IsIssued == true)
                                     .ToList();
            // When there is nothing to return, no screen is shown and the callback is told to
            // continue.
            if (toolReturnCandidates.Count > 0)
                new ReturnConfirmedToolsVM(info, toolReturnCandidates, callback).Launch();
            else
                callback?.Invoke(OverlayFinishTypes.Continue);
        }
    }
}
