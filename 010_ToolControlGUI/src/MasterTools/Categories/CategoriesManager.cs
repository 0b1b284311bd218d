/*
 * Configures the category list window: a details editor, a filter on name only, no deactivate
 * support, the category update event and the add permission, and passes the category condition
 * locations to the base manager. Both the full list and single-item lookups read from the database
 * through WcfCategoryGetter.
 */
using Database.Getters;
using GuiShared;
using static GuiShared.Events;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlGUI.AdminClient;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlGUI.MasterTools.Categories
{
    // This object manages the window that displays the list of categories and their details.
    public class CategoriesManager : BaseDisplayManager
    {
        public CategoriesManager(IDisplayManagerInfo info)
            : base(info, new AdminDisplayManagerConfig
            {
                DetailsControl = new CategoriesMainEditorVM(info),
                FilterChoices = new List<string> { LocalizedText.GUIStrings.Name },
                SupportsDeactivate = false,
                ObjectUpdateEvent = info.EventManager.GetEvent<CategoryUpdateEvent>(),
                AddPermission = Permissions.CAN_ADD_CATEGORIES,
            }, ConditionLocations.CATEGORY_NOT_FOUND_ERROR, ConditionLocations.CATEGORY_NAME_INVALID, ConditionLocations.CATEGORY_NAME_ALREADY_EXISTS,
              ConditionLocations.CATEGORY_PAGE_NUMBER_NOT_SELECTED, ConditionLocations.CATEGORY_CART_NUMBER_NOT_SELECTED,
              ConditionLocations.CATEGORY_LOCATION_NOT_FOUND_ERROR)
        { }

        /// <summary>
        /// Returns every category the getter yields; no per-employee filtering happens here.
        /// </summary>
        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
            => new WcfCategoryGetter(dbConnection).GetAll().Cast<IScreenObject>().ToList();

        /// <summary>
        /// A new getter is made for each call on the caller's connection.
        /// </summary>
        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
            => new WcfCategoryGetter(dbConnection).GetByPrimaryKey(itemId);
    }
}
