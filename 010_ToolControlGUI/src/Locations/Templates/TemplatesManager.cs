using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Database.Accessors;
using Database.DbAccessors;
using Database.Read;
using Database.Update;
using Database.Users;
using GuiShared;
using static GuiShared.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Tools;
using ToolControlGUI.AdminClient;

namespace ToolControlGUI.Locations.Templates
{
    /// <summary>
    /// This is the admin screen for location templates. Deactivation is turned off, and adding
    /// requires CanAddTemplates.
    /// </summary>
    public class TemplatesManager : BaseDisplayManager
    {
        public TemplatesManager(IDisplayManagerInfo info) : base(info, new AdminDisplayManagerConfig
        {
            DetailsControl = new TemplateMainEditorVM(info),
            AddPermission = Permissions.CanAddTemplates,
            FilterChoices = new List<string>
            {
#pragma warning disable CS0618 // Type or member is obsolete
                ToolControlSystem.LocalizedText.GUIStrings.Name,
#pragma warning restore CS0618 // Type or member is obsolete
            },
            ObjectUpdateEvent = info.EventManager.GetEvent<TemplateUpdateEvent>(),
            SupportsDeactivate = false,
        }, ConditionLocations.TemplatesAddButton, ConditionLocations.AddTemplateOverlay, ConditionLocations.EditTemplateOverlay,
        ConditionLocations.TemplatesFilterByList, ConditionLocations.TemplatesFilter, ConditionLocations.TemplatesUpdateAll, canLogEvents: true)
        {
        }

        /// <summary>
        /// Templates are listed without any per-employee filtering, so every template is returned
        /// regardless of the current employee.
        /// </summary>
        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            return new LocationTemplateDb(dbConnection).GetListOfAllTemplatesOnly().Cast<IScreenObject>().ToList();
        }


        /// <summary>
        /// This reloads a single template by id, for example after a TemplateUpdateEvent, so the
        /// list shows what is in the database.
        /// </summary>
        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            return new LocationTemplateDb(dbConnection).GetById(itemId);
        }
    }
}
