/*
 * Plugs verifications into the generic admin display manager. The constructor gives the base class
 * a verification editor, a single name filter, the verification update event to watch, the
 * permission needed to add items and a condition location for each operation, with deactivation
 * turned off. The two overrides supply the data: one reads every verification for the left-side
 * list, the other reads a single record by id.
 */
using ToolControlGUI.AdminClient;
using Database;
using Database.Getters;
using static GuiShared.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows.Controls;
using Database.Update;

namespace ToolControlGUI.MasterTools.Verifications
{
    public class VerificationsManager : BaseDisplayManager
    {
        public VerificationsManager(IDisplayManagerInfo info)
            : base(info, new AdminDisplayManagerConfig
                {
                    DetailsControl = new VerificationsMainEditorVM(info),
                    FilterChoices = new List<string>
                    {
                        ToolControlSystem.LocalizedText.GUIStrings.Name
                    },
                    SupportsDeactivate = false,
                    ObjectUpdateEvent = info.EventManager.GetEvent<VerificationUpdateEvent>(),
                    AddPermission = Permissions.CanEditVerifications
                }, ConditionLocations.VerificationsManager, ConditionLocations.VerificationsManagerRefreshList, ConditionLocations.VerificationsManagerItemSelected, ConditionLocations.VerificationsManagerEditButton_OnClick, ConditionLocations.VerificationsManagerApply_OnClick, ConditionLocations.VerificationsManagerQRCode)
        {
        }

        /// <summary>
        /// Refresh the left side list
        /// </summary>
        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            // No per-employee filtering happens here, so every row from GetAll is listed; each is
            // cast to IScreenObject so the base class can handle the list generically.
            return new WcfVerificationGetter(dbConnection).GetAll().Cast<IScreenObject>().ToList();
        }

        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            // Uses the connection passed in by the caller instead of opening its own.
            return new WcfVerificationGetter(dbConnection).GetByPrimaryKey(itemId);
        }
    }
}
