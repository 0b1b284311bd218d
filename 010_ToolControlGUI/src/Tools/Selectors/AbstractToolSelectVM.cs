/*
 * Base view model for a tool-selection overlay with two grids, one for items not yet selected and
 * one for selected (scanned) items. Each grid is exposed as an ICollectionView with select or
 * clear, bulk and edit commands, plus finish and special-function labels. Derived classes supply
 * every view, label and command. The base only fixes the overlay setup passed to its own base
 * constructor (help key Undefined, the given timeout and constant flags) and keeps the filter
 * hidden.
 */
using System;
using System.ComponentModel;
using GuiShared;
using ToolControlSystem.Enums;
using System.Windows.Input;
using ToolControlGUI.Shared;

namespace ToolControlGUI.Tools.Selectors
{
    public abstract class AbstractToolSelectVM : AbstractStandardDeviceOverlayVM, IToolGridDevice, IFilteredDataGridColumns
    {
        protected AbstractToolSelectVM(string title, IDisplayManagerInfo info, Action<OverlayFinishTypes> onFinishedCallback, int inactivityTimeoutSeconds)
            : base(title, info, HelpMenuKey.Undefined, false, inactivityTimeoutSeconds, false, onFinishedCallback)
        {
        }

        #region selection grid

        public abstract bool DesktopMode { get; }
        public abstract string PrimaryHeader { get; }
        public abstract bool EmphasizeLocationDisplay { get; }

        public abstract string NotSelectedLabel { get; }

        public bool IsFilterVisible => false;

        public abstract ICollectionView NotSelectedCollectionView { get; protected set; }

        public abstract ICommand SelectCommand { get; }

        public abstract ICommand SelectAllCommand { get; }

        public abstract ICommand EditNotSelectedInstanceCommand { get; }

        #endregion

        #region scanned grid

        public abstract string SelectedLabel { get; }

        public abstract ICollectionView SelectedCollectionView { get; protected set; }

        public abstract ICommand ClearCommand { get; }

        public abstract ICommand ClearAllCommand { get; }

        public abstract ICommand EditSelectedInstanceCommand { get; }

        public abstract string FinishLabel { get; }

        public abstract string SpecialFunctionLabel { get; }

        public abstract ICommand SpecialFunctionCommand { get; }

        #endregion
    }
}
