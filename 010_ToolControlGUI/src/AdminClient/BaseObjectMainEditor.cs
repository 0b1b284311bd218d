/*
 * Abstract base for admin editors of objects that have custom text, pairing the main editor view
 * model with a child info editor. Selection changes and change resets first load the derived
 * class's custom text into InfoEditor, then let the base class continue. New items are created at
 * the event log root location, and adding or removing is allowed by the edit permission given to
 * the constructor.
 */
using Common;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using System;
using System.Windows;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;
using ToolControlGUI.Shared;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.AdminClient
{
    public abstract class BaseObjectMainEditor : AbstractMainEditorVM
    {
        #region DataMembers
        private readonly Permissions mEditPermission;
        #endregion

        protected BaseObjectMainEditor(IDisplayManagerInfo info, Permissions editPermission)
            : base(info, 0, true)
        {
            mEditPermission = editPermission;
            // Registered as a child editor here, so it exists before any selection or reset
            // updates it.
            InfoEditor = new BaseObjectInfoEditor(info, editPermission);
            AddChildEditor(InfoEditor);
        }

        public BaseObjectInfoEditor InfoEditor { get; }

        public override void SelectedObjectChanged(ToolControlSystem.Interfaces.IScreenObject newSelection)
        {
            if (newSelection != null)
            {
                InfoEditor.ItemUpdated(GetCustomText(newSelection.Id));
            }
            else
            {
                // With no selection, the info editor is emptied.
                InfoEditor.ItemUpdated(null);
            }
            base.SelectedObjectChanged(newSelection);
        }

        protected override int GetLocationIdForNewSelection(ToolControlSystem.Interfaces.IScreenObject newSelection)
        {
            return EventLog.ROOT_LOCATION_ID;
        }
        public override void ClearChanges()
        {
            // Reloads the stored text for the current selection, discarding unsaved edits in the
            // info editor.
            InfoEditor.ItemUpdated(GetCustomText(mSelectedId));
            base.ClearChanges();
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            CreateNewItem(EventLog.ROOT_LOCATION_ID, null);
            // The previous selection id is not used, and success is reported once the
            // root-location item is created.
            OnCreateNewResult(true);
        }
        /// <summary>Derived classes override this to provide the custom text of the item with the given id.
        /// </summary>
        protected abstract WcfCustomText GetCustomText(int id);

        public override bool CanAddRemoveSelectedItem()
        {
            // Returns false while permissions are unset; otherwise it reads the entry indexed by
            // the edit permission's enum value.
            return mPermissions != null && mPermissions[(int)mEditPermission];
        }
    }
}
