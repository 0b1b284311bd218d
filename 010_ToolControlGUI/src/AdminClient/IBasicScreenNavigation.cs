/*
 * Declares what a list-and-editor admin screen exposes to shared navigation: change tracking, a
 * deactivated-item toggle, text and drop-down filtering, new, delete, restore and import commands,
 * a collection view with its selected object, and hot-link execution.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.AdminClient
{
    public interface IBasicScreenNavigation
    {
        bool DisableInternalNavigationIfChanged { get; }
        bool IsChanged { get; }

        bool AllowToggleShowDeactivated { get; }
        bool ShowDeactivated { get; set; }

        bool SupportsSearch { get; }
        bool FilterTextDisabled { get; }
        string FilterText { get; set; }
        List<string> FilterDropDownChoices { get; }
        /// <summary>
        /// Index into FilterDropDownChoices; it is settable so a bound drop-down can write the
        /// user's choice back.
        /// </summary>
        int SelectedFilterChoiceIndex { get; set; }
        ICommand ClearFilterTextCommand { get; }

        ICommand NewCommand { get; }
        ICommand DeleteCommand { get; }
        ICommand RestoreCommand { get; }

        ICommand ImportCommand { get; }

        ICollectionView ScreenObjectCollectionView { get; }
        IScreenObject SelectedScreenObject { get; set; }

        void ExecuteHotLink(HotLinkNavigationInfo hotLink);
        bool ScrollNextChange { get; set; }
    }
}
