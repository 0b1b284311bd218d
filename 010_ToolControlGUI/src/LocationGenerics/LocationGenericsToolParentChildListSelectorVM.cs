/*
 * Offers tool parent-child location generics for selection; the list is loaded from the database
 * once, when the selector is built. Filter text is trimmed of trailing spaces and matched
 * case-insensitively against item names. If nothing matches, a dialog offers to create a location
 * with the filter text as its name. The new location is sent through a LocationGenericGuiUpdater
 * and appended to mItems, so later matches find it without a reload. A selection first raises
 * Finished and then passes the item to the callback.
 */
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.LocationGenerics
{
    public class LocationGenericsToolParentChildListSelectorVM : AbstractScreenObjectListSelectorVM<WcfLocationGeneric>
    {
        /// <summary>
        /// Receives the chosen location; it is invoked null-conditionally, so a null callback only
        /// skips notification.
        /// </summary>
        private readonly Action<WcfLocationGeneric> mSelectedCallback;

        public LocationGenericsToolParentChildListSelectorVM(IDisplayManagerInfo info, Action<WcfLocationGeneric> selectedCallback, bool showInstructionsInControl, int? initialSelectionId)
            : base(info, GetListOfItems(info.DbConnectionString), ToolControlSystem.LocalizedText.GUIStrings.Location, initialSelectionId, showInstructionsInControl)
        {
            mSelectedCallback = selectedCallback;
        }

        /// <summary>
        /// Only tool parent-child locations are loaded.
        /// </summary>
        private static IEnumerable<WcfLocationGeneric> GetListOfItems(DbConnectionStringBuilder dbConnectionString)
        {
            using (var conn = Database.DalFactory.GetDbConnection(dbConnectionString))
            {
                conn.Open();
                return new Database.Update.LocationGenericDb(conn, false).GetListOfAll(LocationGenericTypes.ToolParentChild);
            }
        }

        protected override void ClearCommandExecute()
        {
            // Clearing both the filter text and the view's current item leaves nothing selected.
            FilterText = null;
            ThreadHelper.MoveCurrentToOnUIThread(ScreenObjectsView, null);
        }

        protected override bool ClearCommandCanExecute()
        {
            return true;
        }

        protected override void SelectedCommandExecute(WcfLocationGeneric x)
        {
            // Finished is raised before the callback, so listeners that close the selector run
            // before the chosen item is handled.
            Finished?.Invoke(this, EventArgs.Empty);
            mSelectedCallback?.Invoke(x);
        }

        protected override ConditionLocations Location_FilterReturnPress { get; } =
            ConditionLocations.GUI__LOCATION_GENERIC_CHOOSER__FILTER_ENTER;

        protected override void FilterReturnPressExecute(string filterText)
        {
            // Enter on a blank filter does nothing rather than offering to create an unnamed
            // location.
            if (string.IsNullOrWhiteSpace(filterText))
                return;

            CreateNewWithPrompt(
                (location, isValid) =>
                {
                    // When the user declines or creation does not complete, isValid is false and
                    // nothing is selected.
                    if (isValid)
                    {
                        SelectedCommandExecute(location);
                    }
                });
        }

        private WcfLocationGeneric GetMatchForFilterText()
        {
            // Trailing spaces are removed and written back only when trimming changed the text.
            // For example, "Bay 3  " becomes "Bay 3" and then matches an item named "bay 3". A
            // null FilterText gives null, and the "?? false" leaves it unchanged.
            var filterText = FilterText?.TrimEnd();
            if (!filterText?.Equals(FilterText) ?? false)
                FilterText = filterText;

            return mItems.FirstOrDefault(i => i.Name.Equals(FilterText, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The callback gets one of three outcomes: an exact name match with true, null with true
        /// when the filter is blank (no selection is valid), or the result of the create prompt.
        /// </summary>
        public void GetCurrentSelection(System.Action<WcfLocationGeneric, bool> callback)
        {
            var item = GetMatchForFilterText();
            if (item != null)
            {
                callback.Invoke(item, true);
                return;
            }
            if (string.IsNullOrWhiteSpace(FilterText))
            {
                callback.Invoke(null, true);
                return;
            }

            CreateNewWithPrompt(callback);
        }

        private void CreateNewWithPrompt(Action<WcfLocationGeneric, bool> callback)
        {
            // The match is checked again because FilterReturnPressExecute calls this method
            // directly, without going through GetCurrentSelection.
            var item = GetMatchForFilterText();
            if (item != null)
            {
                callback.Invoke(item, true);
                return;
            }

            new DialogOverlayVM($"{ToolControlSystem.LocalizedText.GUIStrings.Create}: {FilterText}", mInfo,
                    ans => { OnCreateNewPromptAnswer(ans, callback); })
                .Launch();
        }

        /// <summary>
        /// The callback runs for every answer. isValid becomes true only after CreateNew has
        /// returned, so a "No" or an interrupted creation reports a null item with false.
        /// </summary>
        private void OnCreateNewPromptAnswer(bool answer, Action<WcfLocationGeneric, bool> callback)
        {
            WcfLocationGeneric theItem = null;
            var isValid = false;
            if (answer)
            {
                mInfo.ErrorHandlerFactory.Get(
                    () =>
                    {
                        theItem = CreateNew(FilterText);
                        isValid = true;
                    }, ConditionLocations.GUI__LOCATION_GENERIC_CHOOSER__OPERATION).Invoke();
            }

            callback.Invoke(theItem, isValid);
        }

        private WcfLocationGeneric CreateNew(string name)
        {
            // The -1 id marks a location that does not exist yet; the item returned in Update
            // after Execute is the one stored and returned.
            var updateObj = new LocationGenericGuiUpdater(
                new WcfLocationGeneric(-1, name, LocationGenericTypes.ToolParentChild));
            updateObj.Execute(mInfo);
            var addItem = updateObj.Update;
            mItems.Add(addItem);
            return addItem;
        }

        public event EventHandler Finished;
    }
}
