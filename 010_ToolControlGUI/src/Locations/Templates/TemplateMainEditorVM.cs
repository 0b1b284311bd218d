/*
 * Edits a location template's name and its list of child generics, and builds the updaters that
 * save or delete it. Selecting an item or creating a new one reloads the name and children from
 * the database through RefreshForNewItem. That method writes the fields directly, so loading does
 * not set IsChanged. Child edits go through TemplateChildrenSelectorOverlayVM, whose result
 * replaces Children and marks the editor changed. GetUpdate sends the name and all children, the
 * delete updater sends only id and name, and restore throws.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using Database;
using Database.Update;
using GuiShared;
using GuiShared.ViewModels;
using GuiShared.GuiUpdaters;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using System.Windows.Input;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.EventLog;
using ToolControlOperations;

namespace ToolControlGUI.Locations.Templates
{
    public class TemplateMainEditorVM : AbstractMainEditorVM
    {
        private string mName;
        private List<GenericForTemplateDisplay> mChildren;

        public TemplateMainEditorVM(IDisplayManagerInfo info)
            : base(info)
        {
            DbConnection dbConnection;
            using (dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                dbConnection.Open();
                var profileDb = new ProfileDb(dbConnection, false);
                // The edit right is read once, at construction, from the employee's combined
                // permissions at the root location, and it gates the child editing command.
                CanEditInfo = profileDb.GetEmployeeCombinedPermissions(info.CurrentEmployee.Id, EventLog.ROOT_LOCATION_ID)[(int)Permissions.TemplateEdit];
            }

            EditChildLocationsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.LOC_C_TEMPLATE_EDIT_CHILD_LOCATIONS_BUTTON,
                HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => { return CanEditInfo; },
                ExecuteDelegate = x => { EditChildLocationsCommandExecute(); },
            };
        }

        public string Name
        {
            get { return mName; }
            set
            {
                // Assigning the same name leaves IsChanged untouched.
                if (mName != value)
                {
                    mName = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public ICommand EditChildLocationsCommand { get; }

        public bool CanEditInfo { get; }

        public List<GenericForTemplateDisplay> Children
        {
            get { return mChildren; }
            // Unlike Name, any assignment marks the editor changed, even when the same list is
            // assigned.
            set
            {
                mChildren = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Children));
            }
        }

        /// <summary>
        /// Children is mapped through ToWcf into the update's Generics, and the updater is handed
        /// to the callback rather than returned.
        /// </summary>
        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            WcfTemplateUpdate update = new WcfTemplateUpdate
            {
                Id = mSelectedId,
                Delete = false,
                Name = Name,
                Generics = Children.Select(c => c.ToWcf()).ToArray()
            };
            callback(new TemplateGuiUpdater(update));
            return;
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            if (restore)
            {
                throw new NotSupportedException("Does not support restore");
            }

            // A delete carries the id and name but no generics.
            WcfTemplateUpdate update = new WcfTemplateUpdate
            {
                Id = mSelectedId,
                Delete = true,
                Name = Name
            };

            return new TemplateGuiUpdater(update);
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            // Loading happens here as a side effect of selection, and the returned location id is
            // always the root.
            RefreshForNewItem(newSelection.Id);

            // Doesn't really matter.  Template isn't a top level location for Restoring.
            return EventLog.ROOT_LOCATION_ID;
        }

        private void RefreshForNewItem(int newId)
        {

            DbConnection dbConnection;
            using (dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();

                var templateDb = new LocationTemplateDb(dbConnection, false);
                var item = templateDb.GetById(newId);
                // A template that is not found, such as with the id -1 passed by CreateNewItem,
                // gives an empty name.
                mName = item?.DisplayName ?? string.Empty;

                var locationGenericDb = new LocationGenericDb(dbConnection, false);
                // The getter receives ChildChangedCallback, which only sets IsChanged.
                mChildren = locationGenericDb.GetDisplayListForTemplateId(newId, ChildChangedCallback);
            }

            // The fields were set directly, so these notifications update the bindings without
            // marking anything changed.
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Children));
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            // Clears the name and children by loading id -1 before the base creates the new item
            // at the root location.
            RefreshForNewItem(-1);

            CreateNewItem(EventLog.ROOT_LOCATION_ID);

            OnCreateNewResult(true);
        }

        public override bool CanAddRemoveSelectedItem()
        {
            // A null mPermissions array denies add and remove.
            return mPermissions != null && mPermissions[(int)Permissions.TemplateEdit];
        }

        private void ChildChangedCallback()
        {
            // Just mark as changed, and they have to decide to save it or not.
            if (!IsChanged)
            {
                IsChanged = true;
            }
        }

        private void EditChildLocationsCommandExecute()
        {
            // The overlay opens for the current template id and reports back through
            // EditChildLocationsCallback.
            var overlay = new TemplateChildrenSelectorOverlayVM(mSelectedId, Name, Info, EditChildLocationsCallback);
            overlay.Launch();
        }

        private void EditChildLocationsCallback(IList<GenericForTemplateDisplay> newChildren)
        {
            // Null from a cancel leaves Children and IsChanged as they were.
            if (newChildren != null)
            {
                Children = newChildren.ToList();
            }
        }

        public override void ClearChanges()
        {
            // Just refresh all
            RefreshForNewItem(mSelectedId);

            // Edits are discarded by reloading the selected template before the base clears its
            // change state.
            base.ClearChanges();
        }
    }
}
