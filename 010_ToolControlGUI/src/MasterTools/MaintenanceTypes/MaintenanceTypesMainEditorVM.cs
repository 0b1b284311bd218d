/*
 * Edits the selected maintenance type. The base class receives MaintenanceTypeAddDelete as its
 * permission. Custom text is loaded from the database by id. Each update path builds a
 * WcfMaintenanceType from mSelectedId and InfoEditor's custom text, and wraps it in a
 * MaintenanceTypeGuiUpdater. The delete path sets Delete to true and the save path sets it to
 * false. The import command builds the same save-shaped object and hands it to
 * ToolMaintenanceImporter.
 */
using System;
using System.Data.Common;
using System.Windows.Input;
using Database;
using Database.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.ToolMaintenances;
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.MaintenanceTypes
{
    public class MaintenanceTypesMainEditorVM : BaseObjectMainEditor
    {
        public ICommand ImportCommand { get; }

        public MaintenanceTypesMainEditorVM(IDisplayManagerInfo info) : base(info, Permissions.MaintenanceTypeAddDelete)
        {
            ImportCommand = ImportCommandCreator(info);
        }

        protected override WcfCustomText GetCustomText(int id)
        {
            using (DbConnection dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();
                WcfMaintenanceType wcfTool = new WcfMaintenanceTypeGetter(dbConnection).GetByPrimaryKey(id);
                // The null-conditional yields null instead of throwing when no record matches the
                // id.
                return wcfTool?.CustomText;
            }
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {

            // Builds the delete update from the current selection and its current custom text,
            // with Delete set to true.
            return new MaintenanceTypeGuiUpdater(new WcfMaintenanceType
                {
                    Id = mSelectedId,
                    CustomText = InfoEditor.GetCustomTextUpdate(),
                    Delete = true
                });
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            // The callback runs synchronously with the save update, which carries Delete set to
            // false.
            callback(new MaintenanceTypeGuiUpdater(new WcfMaintenanceType
            {
                Id = mSelectedId,
                CustomText = InfoEditor.GetCustomTextUpdate(),
                Delete = false
            }));
        }

        private ICommand ImportCommandCreator(IDisplayManagerInfo info)
        {
            // Errors from the command go to the error handler factory under the
            // MaintenanceTypeImport condition location, using the DisplayOverlay handler type. The
            // command can run only while a selection exists and there are no unsaved edits. For
            // example, an mSelectedId of -1 or IsChanged being true disables it.
            return new AdvancedCommand(info.ErrorHandlerFactory,
                                       ConditionLocations.MaintenanceTypeImport,
                                       HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => mSelectedId >= 0 && !IsChanged,
                ExecuteDelegate = x =>
                                  {
                                      // Builds the same object as GetUpdate. Because the command
                                      // is disabled while IsChanged is true, the importer receives
                                      // the stored custom text rather than pending edits.
                                      var maintenanceType = new WcfMaintenanceType
                                                        {
                                                            Id = mSelectedId,
                                                            CustomText = InfoEditor.GetCustomTextUpdate(),
                                                            Delete = false
                                                        };
                                      new ToolMaintenanceImporter(info, maintenanceType).StartImportProcessWithPermissionsCheck();
                                  }
            };
        }
    }
}
