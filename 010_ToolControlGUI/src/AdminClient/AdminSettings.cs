using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Employees.Certifications;
using ToolControlGUI.Locations;
using ToolControlGUI.Locations.AuditTypes;
using ToolControlGUI.Locations.Templates;
using ToolControlGUI.Locations.WorkLocations;
using ToolControlGUI.MasterTools.Categories;
using ToolControlGUI.MasterTools.MaintenanceTypes;
using ToolControlGUI.MasterTools.Units;
using ToolControlGUI.MasterTools.Verifications;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.StatusTypes;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.AdminClient
{
    /// <summary>This class holds one node in the tree structure for the Edit System window.
    /// In addition to the desired items in the folder structure of that window, instances of this
    /// class that don't represent EditorVM objects are ununsed at the time of this writing and
    /// should be used as appropriate if adding functionality in the future. Also the structure of
    /// the tree may not be as expected if/when such functionality is added.
    /// </summary>
    public class SettingsTreeNode : NotifyPropertyChangedBase, ToolControlSystem.Interfaces.IScreenObject
    {
        #region Data Members
        /// <summary>Object used to lazily construct the main editor along with this node.
        /// </summary>
        private Func<AbstractMainEditorVM> mConstructor;
        /// <summary>
        /// Created on first read of DetailsControlVM and disposed when the node is deselected.
        /// Selecting the node again builds a new editor.
        /// </summary>
        private AbstractMainEditorVM mDetailsControlVM;
        private bool mIsSelected = false;
        private bool mIsExpanded = false;
        #endregion

        /// <summary>Constructor for node that doesn't show an EditorVM when selected.
        /// </summary>
        public SettingsTreeNode(string name, SettingsTreeNode parent)
            : this(name, false, null, parent)
        { }
        /// <summary>Constructor for node that shows an EditorVM when selected.
        /// </summary>
        public SettingsTreeNode(string name, Func<AbstractMainEditorVM> detailsVM,
                                SettingsTreeNode parent)
            : this(name, true, detailsVM, parent)
        { }

        /// <summary>
        /// Selectable is fixed here. Only nodes built with an editor factory ever return an editor.
        /// </summary>
        private SettingsTreeNode(string name, bool selectable, Func<AbstractMainEditorVM> detailsVM,
                                 SettingsTreeNode parent)
        {
            this.DisplayName = name;
            this.Selectable = selectable;
            mConstructor = detailsVM;
            Children = new List<SettingsTreeNode>();
            Parent = parent;
        }

        public AbstractMainEditorVM DetailsControlVM
        {
            get
            {
                // Non-selectable nodes may have no constructor at all, so this check has to run
                // before the factory is called.
                if (!Selectable)
                    return null;
                if (mDetailsControlVM == null)
                    mDetailsControlVM = mConstructor();
                return mDetailsControlVM;
            }
        }

        public string DisplayName { get; }

        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                if (mIsSelected != value)
                {
                    // Only deselection releases the editor. Selecting a node leaves creation to
                    // the next read of DetailsControlVM.
                    if (value == false && mDetailsControlVM != null)
                    {
                        // Release the editor control when deselecting the node.
                        mDetailsControlVM.Dispose();
                        // Clearing the field makes the next read build a fresh editor instead of
                        // returning the disposed one.
                        mDetailsControlVM = null;
                    }
                    mIsSelected = value;
                    // This is raised after disposal, so bindings that react to the change never
                    // see the disposed editor.
                    OnPropertyChanged("IsSelected");
                }
            }
        }
        public bool IsExpanded
        {
            get { return mIsExpanded; }
            set
            {
                if (mIsExpanded != value)
                {
                    mIsExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
                // This runs even when the value did not change, so expanding a node always opens
                // its whole ancestor chain. Collapsing a node leaves its parents as they are.
                if (mIsExpanded && Parent != null)
                {
                    Parent.IsExpanded = true;
                }
            }
        }
        public List<SettingsTreeNode> Children { get; set; }
        public SettingsTreeNode Parent { get; }

        // IScreenObject-required
        public int Id { get { return -2; } }
        /// <summary>
        /// Settings nodes are never treated as deactivated.
        /// </summary>
        public bool Deactivated { get { return false; } }
        public bool Selectable { get; }
    }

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

    /// <summary>In the Edit System window, the title of the overlay window shows up using
    /// a TextBox that doesn't convert normal enums to localized strings. This class is provided as a
    /// way to instantiate an XamlLocalizedEnumConverter that does convert the enum values, and can
    /// therefore be listed in the XAML instead of the normal one. (Another approach would be to
    /// use an instance here to provide the existing HeaderDropdownMenu with a converter from
    /// enum to string but unfortunately that existing class doesn't use such a style.)
    /// </summary>
    public class AdminSettingsLocalizedEnumConverter : ResourceEnumConverter
    {
        /// <summary>
        /// This uses the AdminSettings type together with the EnumStrings resources, so enum values
        /// bound in the XAML resolve to their localized text.
        /// </summary>
        public AdminSettingsLocalizedEnumConverter() : base(typeof(AdminSettings), EnumStrings.ResourceManager) { }
    }
}
