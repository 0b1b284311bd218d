/*
 * Two tool-selection overlays. One confirms a single rolled-up tool and reports yes or no. The
 * other lists tool displays grouped by master tool and returns one chosen display. Picking a group
 * opens either a unique-tool picker, when the group needs one, or the confirmation overlay. Only a
 * positive answer from that second overlay finishes the list and passes the tool on; cancelling or
 * choosing nothing returns null.
 */
using System;
using System.Linq;
using GuiShared;
using ToolControlDevice.Tools;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
    public class ToolChoiceConfirmVM : AbstractStandardDeviceOverlayVM
    {
        private readonly Action<bool> mCallback;

        public ToolChoiceConfirmVM(string userInstructions, IDisplayManagerInfo info, ToolDisplayRollup toolToConfirm, Action<bool> callback) : base(userInstructions, info, HelpMenuKey.AddTool)
        {
            ToolToConfirm = toolToConfirm;
            mCallback = callback;
        }

        public ToolDisplayRollup ToolToConfirm { get; }

        /// <summary>
        /// Finish is always allowed. Finishing reports true and cancelling reports false, each
        /// after the base command runs.
        /// </summary>
        protected override bool FinishCommandCanExecute()
        {
            return true;
        }

        protected override void FinishCommandExecute()
        {
            base.FinishCommandExecute();
            mCallback?.Invoke(true);
        }

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            mCallback?.Invoke(false);
        }
    }

    public class ToolInventoryRolledUpSelectVM : AbstractToolDisplayRollupSelectVM<ToolDisplayRollupSelectCallback>
    {
        private readonly Action<ToolDisplay> mCallback;

        public ToolInventoryRolledUpSelectVM(string userInstructions
            , System.Collections.Generic.List<ToolDisplay> toolDisplays
            , IDeviceInfo deviceInfo
            , Action<ToolDisplay> callback
            , int inactivityTimeoutSeconds = 0
        ) : base(userInstructions, toolDisplays, deviceInfo, inactivityTimeoutSeconds)
        {
            mCallback = callback;
        }

        protected override System.Collections.Generic.List<ToolDisplayRollupSelectCallback> BuildOptions(System.Collections.Generic.List<ToolDisplay> toolDisplays)
        {
            // Builds one option per master tool id, labelled with the localized unassigned text
            // and the group size. Displays with ids 7, 7 and 9 give two options, labelled with 2
            // and 1.
            return toolDisplays.GroupBy(td => td.MasterTool.Id).Select(g => new ToolDisplayRollupSelectCallback(g.ToList(), mDeviceInfo, SelectCallback, string.Format("{0}: {1}", ToolControlSystem.LocalizedText.GUIStrings.UnAssignedQty, g.Count()))).ToList();
        }

        private void SelectCallback(ToolDisplayRollup selectedItem)
        {
            if (selectedItem != null)
            {
                if (ToolDisplay.SetNeedsUniqueResolution(selectedItem.ToolDisplays))
                {
                    new UniqueToolSelectVM(ToolControlSystem.LocalizedText.GUIStrings.SelectSpecificTool, mDeviceInfo, selectedItem, x =>
                    {
                        if (x != null)
                        {
                            OnFinished();
                            mCallback?.Invoke(x);
                        }
                    }).Launch();
                    return;
                }

                new ToolChoiceConfirmVM(ToolControlSystem.LocalizedText.GUIStrings.ConfirmSelectedTool, Info, selectedItem, x =>
                {
                    // A declined confirmation, like a null unique pick above, leaves this list
                    // unfinished and sends nothing to the callback.
                    if (x)
                    {
                        OnFinished();
                        // Confirmation returns the group's first display, whereas the unique
                        // picker returns the display the user chose.
                        mCallback?.Invoke(selectedItem?.ToolDisplays.First());
                    }
                }).Launch();

            }
            else
            {
                // A null selection finishes the list and reports null, the same result as
                // cancelling.
                OnFinished();
                mCallback?.Invoke(null);
            }
        }

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            mCallback?.Invoke(null);
        }
    }
}
