/*
 * Overlay that asks the user how to handle a column while installing dividers or shelves. The
 * constructor picks one of three prompt texts from the column's bin sizes and exposes two
 * commands, each of which records a choice before finishing. When the overlay finishes, the
 * recorded choice goes to the callback; if neither command ran, that value is still null. The
 * brushes, legend and selected column feed the column display, which is shown only for mixed bin
 * sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using GuiShared;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.RotaryTambour.UserControls;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.Compartments;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
    public class ShelfOrDividerPromptVM : AbstractStandardDeviceOverlayVM
        , IColumnDisplayIndicatorBinding
    {
        private readonly Action<bool?> mCallback;
        public ShelfOrDividerPromptVM(IDisplayManagerInfo info, ColumnDisplay targetColumn, List<LegendItem> legend, Brush panelRemovedBrush, Brush panelInstalledBrush, Action<bool?> callback) : base(GUIStrings.SelectOptionPrompt, info, HelpMenuKey.InstallRotaryTambourDivider, false)
        {
            SelectedColumnDisplay = targetColumn;
            Legend = legend;
            mCallback = callback;
            // pending is true if any bin is extra large, updated if any bin is not; together
            // they pick one of three prompt texts.
            var pending = SelectedColumnDisplay.Bins.Any(b => b.BinSize == RotaryTambourBinSizes.ExtraLarge);
            var updated = SelectedColumnDisplay.Bins.Any(b => b.BinSize != RotaryTambourBinSizes.ExtraLarge);

            PanelInstalledBrush = panelInstalledBrush;
            PanelRemovedBrush = panelRemovedBrush;

            // A column with one extra large bin and one bin of another size sets both flags, so
            // the mixed text shows with the column display. All extra large bins hide the display.
            // No extra large bins, including an empty column, give the third text with the display
            // hidden.
            if (pending)
            {
                if (updated)
                {
                    DetailString = GUIStrings.DividerInstallPromptMixedXlBins;
                    ShowColumnDisplay = true;
                }
                else
                {
                    DetailString = GUIStrings.DividerInstallPromptAllXlBins;
                    ShowColumnDisplay = false;
                }
            }
            else
            {
                DetailString = GUIStrings.DividerInstallPromptNoXlBins;
                ShowColumnDisplay = false;
            }

            DividerInstallModeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.RemoveDividers, HandlerType.DisplayOverlay) { CanExecuteDelegate = x => true, ExecuteDelegate = x =>
            {
                // This command records false, while ShelfInstallModeCommand records true. Each
                // sets the field before calling FinishCommandExecute.
                mUserSelectedDividerInstallMode = false;
                FinishCommandExecute();
            } };

            ShelfInstallModeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.InstallShelfDividers, HandlerType.DisplayOverlay) { CanExecuteDelegate = x => true, ExecuteDelegate = x =>
             {
                 mUserSelectedDividerInstallMode = true;
                 FinishCommandExecute();
             } };
        }

        public Brush PanelRemovedBrush { get; }
        public Brush PanelInstalledBrush { get; }
        public ICommand DividerInstallModeCommand { get; }
        public ICommand ShelfInstallModeCommand { get; }

        /// <summary>
        /// Nullable, so a finish with no selection reports null rather than false.
        /// </summary>
        private bool? mUserSelectedDividerInstallMode;

        protected override void OnFinished()
        {
            // The base finishing logic runs before the callback receives the nullable choice.
            base.OnFinished();
            mCallback?.Invoke(mUserSelectedDividerInstallMode);
        }

        public string DetailString { get; }
        public bool ShowColumnDisplay { get; }

        public List<LegendItem> Legend { get; }
        /// <summary>
        /// Fixed at false for this prompt.
        /// </summary>
        public bool ShowMiddleDividers => false;
        public ColumnDisplay SelectedColumnDisplay { get; }
        public BinDisplay SelectedBin { get; set; }
    }
}
