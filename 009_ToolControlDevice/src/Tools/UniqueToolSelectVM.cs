/*
 * Overlay for choosing one tool from a rollup by its unique data. The constructor makes one option
 * per tool that has unique data. Tools without unique data are merged into a single option that
 * represents the first of them. Finish requires a selection and passes its tool to the callback,
 * while Cancel passes null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Tools
{
    public class UniqueToolSelectVM : AbstractStandardDeviceOverlayVM
    {
        private readonly Action<ToolDisplay> mCallback;

        private ToolDisplayUniqueWrapper mSelectedItem;
        public UniqueToolSelectVM(string userInstructions, IDeviceInfo info, ToolDisplayRollup rolledUpTools, Action<ToolDisplay> callback) : base(userInstructions, info, default(HelpMenuKey))
        {
            mCallback = callback;
            RolledUpTools = rolledUpTools;

            // Pairs each tool with its unique string, computed once and used for both splits
            // below.
            List<(string name, ToolDisplay tool)> uniquesToolList = rolledUpTools.ToolDisplays.Select(td => (name: ToolDisplayUniqueWrapper.GetUniqueData(td), tool: td)).ToList();
            Options = uniquesToolList.Where(stl => !string.IsNullOrEmpty(stl.name)).Select(stl => new ToolDisplayUniqueWrapper(stl.tool, stl.name)).ToList();

            List<(string name, ToolDisplay tool)> noUniqueTools = uniquesToolList.Where(stl => string.IsNullOrEmpty(stl.name)).ToList();
            if (noUniqueTools.Count > 0)
            {
                // For example, 5 tools of which 2 lack unique data give 4 options, the last
                // labelled "(no unique info: qty 2)" and holding the first of those 2 tools.
                Options.Add(new ToolDisplayUniqueWrapper(noUniqueTools[0].tool, $"(no unique info: qty {noUniqueTools.Count})"));
            }
        }

        public List<ToolDisplayUniqueWrapper> Options { get; }

        public ToolDisplayRollup RolledUpTools { get; }
        /// <summary>
        /// Raises the change notification on every set, even when the value is unchanged.
        /// </summary>
        public ToolDisplayUniqueWrapper SelectedItem { get { return mSelectedItem; } set { mSelectedItem = value; OnPropertyChanged("SelectedItem"); } }

        protected override bool FinishCommandCanExecute()
        {
            // This check is what keeps Finish disabled until an option is chosen.
            return SelectedItem != null;
        }

        protected override void FinishCommandExecute()
        {
            base.FinishCommandExecute();
            // The callback runs after the base finish and receives the selected wrapper's tool.
            mCallback?.Invoke(SelectedItem?.Tool);
        }

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            // A null tool tells the callback the choice was cancelled.
            mCallback?.Invoke(null);
        }
    }
}
