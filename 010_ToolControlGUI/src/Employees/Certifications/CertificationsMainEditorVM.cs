/*
 * Edits one certification definition by pairing a details editor with two child views that list
 * the related employees and master tools. The constructor registers all three with the base editor
 * as child editors. When an update or a delete is requested, the selected id and the details
 * editor's current custom text and PIN setting are packed into a WcfCertification inside a
 * CertificationGuiUpdater. Whether items can be added or removed comes from the permissions array,
 * indexed by the edit permission.
 */
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Certifications
{
    public class CertificationsMainEditorVM : AbstractMainEditorVM
    {
        /// <summary>
        /// The permission to create, modify and delete certification definitions; it indexes
        /// mPermissions in CanAddRemoveSelectedItem and in the info editor.
        /// </summary>
        const Permissions CAN_EDIT_PERMISSION = Permissions.CertificationsEdit;

        public CertificationsMainEditorVM(IDisplayManagerInfo info)
            :base(info, 0, true)
        {
            InfoEditor = new CertificationsInfoEditorVM(info, CAN_EDIT_PERMISSION);
            AddChildEditor(InfoEditor);
            EmployeeRelationships = new EmployeeRelationshipsVM(info);
            AddChildEditor(EmployeeRelationships);
            MasterToolRelationships = new MasterToolRelationshipsVM(info);
            AddChildEditor(MasterToolRelationships);
        }

        /// <summary>
        /// Starts true so the details tab shows first, and CreateNewItem sets it back to true
        /// before it creates a new item.
        /// </summary>
        private bool mInfoTabIsSelected = true;
        public bool InfoTabIsSelected
        {
            get => mInfoTabIsSelected;
            set
            {
                // Raises the change notification only when the value really changes, so setting
                // the same value twice notifies bindings once.
                if (mInfoTabIsSelected != value)
                {
                    mInfoTabIsSelected = value;
                    OnPropertyChanged(nameof(InfoTabIsSelected));
                }
            }
        }

        public CertificationsInfoEditorVM InfoEditor { get; }
        public EmployeeRelationshipsVM EmployeeRelationships { get; }
        public MasterToolRelationshipsVM MasterToolRelationships { get; }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            return GetUpdater(true);
        }

        public override void GetUpdate(System.Action<IGuiUpdaterManager> callback)
        {
            // The callback runs synchronously with a non-delete update built from the editor state
            // at call time.
            callback(GetUpdater(false));
        } 

        private CertificationGuiUpdater GetUpdater(bool isDelete)
        {   
            // mSelectedId identifies the record and isDelete only sets the Delete flag. The other
            // fields are read from InfoEditor when the update is built.
            WcfCertification updatedCertification = new WcfCertification()
            {
                Id = mSelectedId,
                CustomText = InfoEditor.GetCustomTextUpdate(),
                PinRequired = InfoEditor.PinRequired,
                Delete = isDelete
            };
            return new CertificationGuiUpdater(updatedCertification);
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            return EventLog.ROOT_LOCATION_ID;
        } 

        public override void CreateNewItem(System.Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            InfoTabIsSelected = true;
            // Creates the new item at the root event-log location with a null second argument,
            // then reports success to the caller.
            CreateNewItem(EventLog.ROOT_LOCATION_ID, null);
            OnCreateNewResult(true);
        }

        public override bool CanAddRemoveSelectedItem()
        {
            // A null array, meaning permissions are not loaded yet, yields false instead of an
            // exception.
            return mPermissions != null && mPermissions[(int)CAN_EDIT_PERMISSION];
        }
    }
}
