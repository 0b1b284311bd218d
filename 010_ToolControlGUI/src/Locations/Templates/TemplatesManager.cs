/*
 * Sets up the administration screen for location templates by giving the base display manager an
 * editor view model, the add permission, one name filter choice and the template update event. It
 * also passes the condition locations for the add button, the overlays, the filter and the
 * update-all action, and turns off deactivation. The list of records and each single record are
 * read through LocationTemplateDb on the connection the base supplies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Database.Update;
using GuiShared;
using static GuiShared.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlGUI.AdminClient;

namespace ToolControlGUI.Locations.Templates
{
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
        ConditionLocations.TemplatesFilterByList, ConditionLocations.TemplatesFilter, ConditionLocations.TemplatesUpdateAll)
        {
        }

        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            // Each template is cast to IScreenObject so the base manager can treat templates like
            // any other screen object.
            return new LocationTemplateDb(dbConnection, false).GetListOfAllTemplatesOnly().Cast<IScreenObject>().ToList();
        }


        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            var template = new LocationTemplateDb(dbConnection, false).GetById(itemId);
            // Returns null when no template has that id. Otherwise it returns a new WcfTemplate
            // that carries only the Id and Name, not the loaded template object.
            return template == null ? null : new ToolControlSystem.Wcf.WcfTemplate(template.Id, template.Name);
        }
    }
}
