/*
 * Lists certification definitions for the admin client and opens the selected one in
 * CertificationsMainEditorVM. The constructor gives the base display manager a config naming that
 * editor, a single name filter, the certification update event and the add permission. It also
 * passes the condition locations for the add, update, delete and restore buttons. Both database
 * overrides read through WcfCertificationGetter: one loads every certification as screen objects,
 * and the other reloads a single certification by its id.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Database.Getters;
using GuiShared;
using static GuiShared.Events;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Certifications
{
    public class CertificationsManager : BaseDisplayManager
    {
        public CertificationsManager(IDisplayManagerInfo info)
            : base(info, new AdminDisplayManagerConfig
            {
                DetailsControl = new CertificationsMainEditorVM(info),
                FilterChoices = new List<string>()
                {
                    GUIStrings.Name,
                },
                SupportsDeactivate = false,
                ObjectUpdateEvent = info.EventManager.GetEvent<CertificationUpdateEvent>(),
                AddPermission = Permissions.ADD_CERTIFICATIONS,
            }, 
                ConditionLocations.ADMIN_CERTIFICATION_ADD_CERTIFICATION_BUTTON,
                ConditionLocations.ADMIN_CERTIFICATION_ADD_UPDATE_CERT_BUTTON,
                ConditionLocations.ADMIN_CERTIFICATION_EDIT_UPDATE_CERT_BUTTON,
                ConditionLocations.ADMIN_CERTIFICATION_EDITOR_UPDATE_BUTTON,
                ConditionLocations.ADMIN_CERTIFICATION_EDITOR_DELETE_BUTTON,
                ConditionLocations.ADMIN_CERTIFICATION_EDITOR_RESTORE_BUTTON,
                null,
                true
            )
        {
        }

        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            // No employee-based filter is applied here. Every certification the getter returns is
            // cast to IScreenObject for the base list.
            return new WcfCertificationGetter(dbConnection, null, null).GetAll()
                .Cast<IScreenObject>().ToList();
        }

        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            // itemId is the certification's primary key.
            return new WcfCertificationGetter(dbConnection, null, null).GetByPrimaryKey(itemId);
        }
    }
}
