using System;
using System.Windows.Input;
using GuiShared.GuiUpdaters;
using ToolControlGUI.Employees.Certifications;
using ToolControlGUI.Locations.AuditTypes;
using ToolControlGUI.Locations.Templates;
using ToolControlGUI.Locations.WorkLocations;
using ToolControlGUI.MasterTools.Categories;
using ToolControlGUI.MasterTools.MaintenanceTypes;
using ToolControlGUI.MasterTools.Units;
using ToolControlGUI.MasterTools.Verifications;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.StatusTypes;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.AdminClient
{
    /// <summary>View model for the section of the edit system view. Designed around having some
    /// editors for composite objects to allow adding and removing, and others for atomic objects
    /// without allowing add or remove. The top editor is just a button to edit templates.
    /// </summary>
    public class SystemObjectsEditorVM : AbstractMainEditorVM
    {
        #region Constructors
        /// <summary>
        /// Every button command is built once here. Each one is tagged with its own
        /// ConditionLocations value, so errors raised by a button can be traced to it.
        /// </summary>
        public SystemObjectsEditorVM(IDisplayManagerInfo info) : base(info, 0, true)
        {
            EditTemplatesCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                                                       ConditionLocations.AdminSettingsTemplatesEditorButton)
            {
                CanExecuteDelegate = (x) => EditTemplatesCommandCanExecute(),
                ExecuteDelegate = (x) => EditTemplatesCommandExecute(),
            };

            EditVerificationsCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                                                           ConditionLocations.AdminSettingsVerificationsEditorButton)
            {
                CanExecuteDelegate = (x) => EditVerificationsCommandCanExecute(),
                ExecuteDelegate = (x) => EditVerificationsCommandExecute(),
            };

            EditMaintenanceTypesCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                                                              ConditionLocations.AdminSettingsMaintenanceTypesEditorButton)
            {
                CanExecuteDelegate = (x) => EditMaintenanceTypesCommandCanExecute(),
                ExecuteDelegate = (x) => EditMaintenanceTypesCommandExecute(),
            };

            EditUnitsCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                                                   ConditionLocations.AdminSettingsUnitsEditorButton)
            {
                CanExecuteDelegate = (x) => EditUnitsCommandCanExecute(),
                ExecuteDelegate = (x) => EditUnitsCommandExecute(),
            };

            EditCertificationsCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                                                            ConditionLocations.AdminSettingsCertificationsEditorButton)
            {
                CanExecuteDelegate = (x) => EditCertificationsCommandCanExecute(),
                ExecuteDelegate = (x) => EditCertificationsCommandExecute(),
            };

            EditStatusTypesCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                                                         ConditionLocations.AdminSettingsStatusTypesEditorButton)
            {
                CanExecuteDelegate = (x) => EditStatusTypesCommandCanExecute(),
                ExecuteDelegate = (x) => EditStatusTypesCommandExecute(),
            };

            EditAuditTypesCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                                                       ConditionLocations.AdminSettingsAuditTypesEditorButton)
            {
                CanExecuteDelegate = (x) => EditAuditTypesCommandCanExecute(),
                ExecuteDelegate = (x) => EditAuditTypesCommandExecute(),
            };

            // This button has no can-execute method and is always enabled. Unlike the others, it
            // opens its own overlay type rather than a ScreenManagerOverlayVM.
            EditWorkOrderWhiteListCommand =
                new AdvancedCommand(info.ErrorHandlerFactory,
                                    ConditionLocations.AdminSettingsWorkOrderWhiteListEditorButton)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => EditWorkOrderWhiteListCommandExecute(),
            };

            EditCategoriesCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                                                           ConditionLocations.AdminSettingsCategoriesEditorButton)
            {
                CanExecuteDelegate = (x) => EditCategoriesCommandCanExecute(),
                ExecuteDelegate = (x) => EditCategoriesCommandExecute(),
            };
        }

        private void EditWorkOrderWhiteListCommandExecute()
        {
            // Each click creates and launches a new overlay, and no reference to it is kept here.
            new WorkOrderWhiteListEditorOverlayVM(Info).Launch();
        }
        #endregion

        #region Properties
        public ICommand EditTemplatesCommand { get; }
        public ICommand EditVerificationsCommand { get; }
        public ICommand EditMaintenanceTypesCommand { get; }
        public ICommand EditUnitsCommand { get; }
        public ICommand EditCertificationsCommand { get; }
        public ICommand EditStatusTypesCommand { get; }
        public ICommand EditAuditTypesCommand { get; }
        public ICommand EditWorkOrderWhiteListCommand { get; }
        public ICommand EditCategoriesCommand { get; }
        #endregion

        #region Methods
        /// <summary>
        /// The editor buttons are always enabled. Any permission check has to happen inside the
        /// launched editor.
        /// </summary>
        private bool EditTemplatesCommandCanExecute()
        {
            return true;
        }
        private void EditTemplatesCommandExecute()
        {
            LaunchObjectEditorInOverlay(GUIStrings.WorkLocationTemplates,
                                        new TemplatesManager(Info));
        }

        private bool EditVerificationsCommandCanExecute()
        {
            return true;
        }
        private void EditVerificationsCommandExecute()
        {
            LaunchObjectEditorInOverlay(GUIStrings.Verifications,
                                        new VerificationsManager(Info));
        }

        private bool EditMaintenanceTypesCommandCanExecute()
        {
            return true;
        }
        private void EditMaintenanceTypesCommandExecute()
        {
            LaunchObjectEditorInOverlay(GUIStrings.MaintenanceTypes,
                                        new MaintenanceTypesManager(Info));
        }

        private bool EditUnitsCommandCanExecute()
        {
            return true;
        }
        private void EditUnitsCommandExecute()
        {
            LaunchObjectEditorInOverlay(GUIStrings.Units,
                                        new UnitsManager(Info));
        }

        private bool EditCertificationsCommandCanExecute()
        {
            return true;
        }
        private void EditCertificationsCommandExecute()
        {
            LaunchObjectEditorInOverlay(GUIStrings.Certifications,
                                        new CertificationsManager(Info));
        }

        private bool EditStatusTypesCommandCanExecute()
        {
            return true;
        }
        private void EditStatusTypesCommandExecute()
        {
            LaunchObjectEditorInOverlay(GUIStrings.StatusTypes,
                                        new StatusTypesManager(Info));
        }

        private bool EditAuditTypesCommandCanExecute()
        {
            return true;
        }
        private void EditAuditTypesCommandExecute()
        {
            LaunchObjectEditorInOverlay(GUIStrings.AuditTypes,
                                        new AuditTypesManager(Info));
        }

        private bool EditCategoriesCommandCanExecute()
        {
            return true;
        }
        private void EditCategoriesCommandExecute()
        {
            LaunchObjectEditorInOverlay(GUIStrings.Categories,
                                        new CategoriesManager(Info));
        }

        /// <summary>
        /// Each launch builds a fresh manager and overlay, so nothing is shared between two
        /// openings of the same editor.
        /// </summary>
        private void LaunchObjectEditorInOverlay(string userPrompt, AbstractAdminDisplayManager manager)
        {
            var overlay = new ScreenManagerOverlayVM(userPrompt, manager, Info);
            overlay.Launch();
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            // This view has no data to refresh, so the callback gets a null updater manager and
            // callers must accept null.
            callback(null);
        }
        #endregion
    }
}
