/*
 * Hosts the printer editor inside the admin main editor. The constructor checks once, over a
 * short-lived database connection, whether the current employee may add or edit printers. It then
 * builds a PrintersEditorVM whose change flag is forwarded to IsChanged. Admin preference updates,
 * ClearChanges and GetUpdate are all passed on to that inner view model.
 */
using Database;
using Database.Update;
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControlGUI.Printer;
using System;
using System.Data.Common;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.AdminClient
{
    public class AdminPrintersEditorVM : AbstractMainEditorVM
    {
        public PrintersEditorVM PrintersEditorVM { get; }

        public AdminPrintersEditorVM(IDisplayManagerInfo info): base(info, 0, true)
        {
            bool canEditInfo;
            using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                conn.Open();
                var db = new LocationTreeDb(conn);
                canEditInfo = db.PermissionCheck(info.CurrentEmployee.Id, ToolControlSystem.Enums.Permissions.AddEditPrinters);
            }

            // The three flags after canEditInfo enable only the Zebra label slot, and no
            // test-print callback is passed.
            PrintersEditorVM = new PrintersEditorVM(info, isChanged => IsChanged = isChanged, canEditInfo, true, false, false);
            Info.EventManager.GetEvent<AdminPreferencesUpdateEvent>().Subscribe(OnAdminPreferencesUpdate);
        }

        public override void Dispose()
        {
            Info.EventManager.GetEvent<AdminPreferencesUpdateEvent>().Unsubscribe(OnAdminPreferencesUpdate);
            base.Dispose();
        }

        private void OnAdminPreferencesUpdate(AdminPreferences preferences)
        {
            // A null preferences object yields null here, which makes RefreshDisplay fall back to
            // the printers in Info.
            PrintersEditorVM.RefreshDisplay(preferences?.Printers);
        }

        public override void ClearChanges()
        {
            PrintersEditorVM.RefreshDisplay();
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            callback(new AdminPreferencesGuiUpdater(PrintersEditorVM.GetPrinterUpdate()));
        }
    }
}
