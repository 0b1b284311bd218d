/*
 * Builds a combo-box filter whose items are the values of the UserScanSources enum, each shown by
 * its localized resource string, and returns the user's choice as enum values. The item list is
 * built once and passed to the base constructor, so the base class's reload hooks are not
 * implemented here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using LocalizedEnums = ToolControlSystem.LocalizedEnums;

namespace ToolControlGUI.Locations
{
    public class UserScanSourcesFilterVM : AbstractComboBoxFilterVM
    {
        public UserScanSourcesFilterVM(IDisplayManagerInfo info, Action changed, List<UserScanSources> excludedSources = null)
            : base(info, changed, null, GetItems(excludedSources))
        { }

        private static IEnumerable<IScreenObject> GetItems(List<UserScanSources> excludedSources)
        {
            var items = new List<NameId>();

            // Each value becomes a NameId whose Id is the enum's integer and whose text is looked
            // up under a key of the form UserScanSources_<value> for the current culture; the
            // exclusion list is handed to DoForAll along with this callback.
            EnumHelpers.DoForAll<UserScanSources>(src =>
                items.Add(new NameId((int)src,
                    LocalizedEnums.EnumStrings.ResourceManager.GetString($"{nameof(UserScanSources)}_{src}", CultureInfo.CurrentCulture))), excludedSources);

            return items;
        }

        public List<UserScanSources> GetSelectedSources()
        {
            var selectedItems = SelectedItems.Select(item => (UserScanSources)item.Id).ToList();
            // An empty selection yields null rather than an empty list, so callers must check for
            // null.
            if (!selectedItems.Any())
                return null;

            return selectedItems;
        }

        /// <summary>
        /// Items exist only from the constructor, so neither a full reload nor a single-item
        /// refresh is provided.
        /// </summary>
        protected override IEnumerable<IScreenObject> GetAllItems() => throw new NotSupportedException();

        protected override IScreenObject GetUpdatedItem(int itemId)
            => throw new NotSupportedException($"{nameof(itemId)} = {itemId}");
    }
}
