/*
 * Editor for a single category with two child editors, one for its name and one for the master
 * tools assigned to it, plus a flag for which tab is shown. Saving builds a WcfCategoryUpdate from
 * the selected id, the info editor's name and the assigned tools, while delete and restore both
 * send an update carrying only the id. New categories are always created at the root location, and
 * adding or removing needs the add-categories permission.
 */
using GuiShared.GuiUpdaters;
using System;
using System.Linq;
using ToolControlGUI.AdminClient;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.Categories
{
    public class CategoriesMainEditorVM : AbstractMainEditorVM
    {
        private const Permissions CAN_EDIT_PERMISSION = Permissions.CAN_ADD_CATEGORIES;

        /// <summary>
        /// Starts true so the info tab is shown first; CreateNewItem sets it back to true.
        /// </summary>
        private bool mInfoTabIsSelected = true;

        public CategoriesMainEditorVM(IDisplayManagerInfo info)
            : base(info, 0, true)
        {
            InfoEditor = new CategoriesInfoEditorVM(info, CAN_EDIT_PERMISSION);
            AddChildEditor(InfoEditor);

            AssignedMasterTools = new AssignedMasterToolsEditorVM(info);
            AddChildEditor(AssignedMasterTools);
        }

        public bool InfoTabIsSelected
        {
            get => mInfoTabIsSelected;
            set
            {
                // PropertyChanged is raised only on a real change, so assigning the same value
                // causes no UI refresh.
                if (mInfoTabIsSelected != value)
                {
                    mInfoTabIsSelected = value;
                    OnPropertyChanged(nameof(InfoTabIsSelected));
                }
            }
        }

        public CategoriesInfoEditorVM InfoEditor { get; }

        public AssignedMasterToolsEditorVM AssignedMasterTools { get; }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            // The restore flag is ignored: delete and restore produce the same id-only update.
            return GetUpdater(true);
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            callback(GetUpdater(false));
        }

        private CategoryGuiUpdater GetUpdater(bool isDelete)
        {
            var updateItem = isDelete ? new WcfCategoryUpdate(mSelectedId)
                : new WcfCategoryUpdate(mSelectedId, InfoEditor.Name,
                AssignedMasterTools?.GetUpdate()?.ToList());
            return new CategoryGuiUpdater(updateItem);
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            return ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID;
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            InfoTabIsSelected = true;
            CreateNewItem(ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID);
            OnCreateNewResult(true);
        }

        public override bool CanAddRemoveSelectedItem()
        {
            // False while permissions are not loaded; otherwise the flag is indexed by the
            // permission's integer value.
            return mPermissions != null && mPermissions[(int)CAN_EDIT_PERMISSION];
        }
    }
}
