/*
 * Wraps one audit type info editor as a child editor and turns that editor's pending change into
 * an AuditTypeGuiUpdater: saves go out with the delete flag cleared, deletions with it set.
 * Restore is refused with an exception, and new items are created under the event log root
 * location rather than the current location.
 */
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;
using GuiShared.GuiUpdaters;
using ToolControlSystem.EventLog;
using ToolControlGUI.AdminClient;

namespace ToolControlGUI.Locations.AuditTypes
{
    /// <summary>
    /// Manages the main editors of the Audit types tab.
    /// </summary>
    public class AuditTypesMainEditorVM : AbstractMainEditorVM
    {
        public AuditTypesMainEditorVM(IDisplayManagerInfo info) : base(info, 0, true)
        {
            InfoEditor = new AuditTypeInfoEditorVM(info);
            AddChildEditor(InfoEditor);
        }
        public AuditTypeInfoEditorVM InfoEditor { get; }

        public override void GetUpdate(System.Action<IGuiUpdaterManager> callback)
        {
            var wcfUpdate = InfoEditor.GetUpdate();
            // Cleared explicitly so an ordinary save is always sent as an update, never as a
            // deletion.
            wcfUpdate.Delete = false;
            callback(new AuditTypeGuiUpdater(wcfUpdate));
        }

        public override bool CanAddRemoveSelectedItem()
        {
            return mPermissions != null && mPermissions[391]; //audit_types_view
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            if (restore)
            {
                throw new System.NotSupportedException("Does not support restore");
            }

            var wcfUpdate = InfoEditor.GetUpdate();
            // The restore case has already thrown, so this always sets Delete to true.
            wcfUpdate.Delete = !restore;
            return new AuditTypeGuiUpdater(wcfUpdate);
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            return EventLog.ROOT_LOCATION_ID; //make newly created results appear independent of location
        }

        public override void CreateNewItem(System.Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            CreateNewItem(EventLog.ROOT_LOCATION_ID, null);
            // The callback receives true right after the base call returns, and
            // previouslySelectedItemId is not used.
            OnCreateNewResult(true);
        }
    }
}
