/*
 * Edits a master tool by composing child editors: identity card, info, maintenance, parent and
 * child kit editors, instances, quantity monitors, attachments, certifications and signature
 * constants. Each child is created from the same display info and passed to AddChildEditor.
 * GetUpdate gathers the children's updates into one WcfMasterToolUpdate, folds the kit flags from
 * the parent editor into the info editor's record, and hands a MasterToolGuiUpdater to the
 * callback. Delete and restore instead reuse the current master tool with only its Deactivated
 * flag changed. A companion image getter resolves a master tool's stored image and falls back to a
 * bundled default.
 */
using GuiShared;
using GuiShared.GuiUpdaters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Locations.ToolQuantityMonitors;
using ToolControlGUI.MasterTools.MasterMaintenances;
using ToolControlGUI.MasterTools.ParentChild;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement;
using ToolControlGUI.Shared.FileManagement.Attachments;
using ToolControlGUI.Shared.Images;
using ToolControlGUI.Tools.Pockets;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools
{
    public class MasterToolMainEditorVM : AbstractMainEditorVM
    {
        public MasterToolIdCardVM IdCard { get; }
        public MasterToolInfoEditorVM InfoEditor { get; }
        public MasterToolInstancesVM InstanceEditor { get; }
        public MasterToolMaintenanceEditorVM MaintenanceEditor { get; }

        public ParentEditorVM ParentEditor { get; }

        public ChildEditorVM ChildEditor { get; }
        public MasterToolQuantityMonitorEditorVM QuantityMonitorEditor { get; }

        public AttachmentsVM AttachmentsVM { get; }

        public MasterToolsCertificationsVM CertificationsEditor { get; }

        public PocketSignatureConstantsVM SignatureConstantsVM { get; }

        private bool mMaintenanceSubTabSelected;
        private bool mInstanceSubTabSelected;

        public MasterToolMainEditorVM(IDisplayManagerInfo info, bool allowEdits = true) : base(info, allowEdits: allowEdits)
        {
            IdCard = new MasterToolIdCardVM(info);
            AddChildEditor(IdCard);

            InfoEditor = new MasterToolInfoEditorVM(info);
            AddChildEditor(InfoEditor);

            MaintenanceEditor = new MasterToolMaintenanceEditorVM(info);
            AddChildEditor(MaintenanceEditor);

            ParentEditor = new ParentEditorVM(info);
            AddChildEditor(ParentEditor);
            ChildEditor = new ChildEditorVM(info);
            AddChildEditor(ChildEditor);

            // The delegate reads ParentEditor.IsChanged each time it is invoked rather than
            // capturing a value once, so ParentEditor must already be assigned above.
            InstanceEditor = new MasterToolInstancesVM(info, () => ParentEditor.IsChanged);
            AddChildEditor(InstanceEditor);

            QuantityMonitorEditor = new MasterToolQuantityMonitorEditorVM(info);
            AddChildEditor(QuantityMonitorEditor);

            AttachmentsVM = new AttachmentsVM(info, WcfAttachmentInfoTransferRequest.ObjectTypes.MasterTool, true);
            AddChildEditor(AttachmentsVM);


            CertificationsEditor = new MasterToolsCertificationsVM(info);
            AddChildEditor(CertificationsEditor);

            SignatureConstantsVM = new PocketSignatureConstantsVM(info);
            AddChildEditor(SignatureConstantsVM);
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            // kitData can be null; then the info editor's own RecordChildEvents and
            // StatusOnTemplateMismatch values stay in place and KitTemplate is left null.
            var kitData = ParentEditor.GetUpdate();

            var masterToolUpdate = InfoEditor.GetUpdate();
            if (kitData != null)
            {
                masterToolUpdate.RecordChildEvents = kitData.RecordChildEvents;
                masterToolUpdate.StatusOnTemplateMismatch = kitData.StatusOnTemplateMismatch;
            }

            var update = new WcfMasterToolUpdate(masterToolUpdate, InfoEditor.GetUdfIndecesArray())
            {
                MasterMaintenances = MaintenanceEditor.GetUpdate(),
                KitTemplate = kitData?.ChildList,
                ToolQuantityMonitors = QuantityMonitorEditor.GetUpdate(),
                Certifications = CertificationsEditor.GetUpdate()?.ToArray(),
            };

            // MasterToolData is only attached when the signature constants were edited; otherwise
            // the update leaves it at its default.
            if (SignatureConstantsVM.IsChanged)
            {
                update.MasterToolData = new WcfMasterToolData() { MasterToolId = update.Id, SignatureConstants = SignatureConstantsVM.GetUpdate() };
            }

            // The device location id is passed only when the GUI type has a device database,
            // otherwise null; a single update is wrapped in a one-item list.
            callback(new MasterToolGuiUpdater(new List<WcfMasterToolUpdate> { update }, Info.GuiType.HasDeviceDb() ? (int?)Info.EventInfo.DeviceLocationId : null, Info.UserDefinedFieldCache, InfoEditor.NewImageFilePath));
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            // The nested initializer sets Deactivated on the MasterTool held by the new update
            // rather than assigning a new MasterTool; restore true gives Deactivated false and
            // restore false gives true.
            var masterToolUpdate = new WcfMasterToolUpdate(InfoEditor.MasterTool, InfoEditor.GetUdfIndecesArray())
            {
                MasterTool =
                {
                    Deactivated = !restore
                }
            };

            return new MasterToolGuiUpdater(new List<WcfMasterToolUpdate> { masterToolUpdate }, Info.GuiType.HasDeviceDb() ? (int?)Info.EventInfo.DeviceLocationId : null, Info.UserDefinedFieldCache, InfoEditor.NewImageFilePath);
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            if (!(newSelection is WcfMasterTool))
            {
                return -1; // Bypass location filter
            }

            return 1;
        }

        /// <summary>
        /// Both sub-tab setters raise PropertyChanged on every assignment, even when the value does
        /// not change.
        /// </summary>
        public bool MaintenanceSubTabSelected
        {
            get => mMaintenanceSubTabSelected;
            set
            {
                mMaintenanceSubTabSelected = value;
                OnPropertyChanged(nameof(MaintenanceSubTabSelected));
            }
        }

        public bool InstanceSubTabSelected
        {
            get => mInstanceSubTabSelected;
            set
            {
                mInstanceSubTabSelected = value;
                OnPropertyChanged(nameof(InstanceSubTabSelected));
            }
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            // The result callback reports true as soon as CreateNewItem(1) returns.
            CreateNewItem(1);
            OnCreateNewResult(true);
        }

        /// <summary>
        /// Returns false while permissions are not loaded (null); otherwise the
        /// Add_Edit_Master_Tools entry decides.
        /// </summary>
        public override bool CanAddRemoveSelectedItem() => (mPermissions != null) && mPermissions[(int)Permissions.Add_Edit_Master_Tools];
    }

    public class MasterToolImageGetter : AbstractImageGetter
    {
        /// <summary>
        /// The resource is read through an "as" cast, so anything that is not a BitmapImage yields
        /// a null default image.
        /// </summary>
        protected override ImageSource DefaultImage { get => System.Windows.Application.Current.FindResource("Tool_Image") as System.Windows.Media.Imaging.BitmapImage; }

        public MasterToolImageGetter(WcfMasterTool masterTool, IStreamingInfo streamInfo, string filePathOverride = null, int decodeSizeLimit = 0) : base(streamInfo, filePathOverride, decodeSizeLimit)
        {
            // FileInfo is set only when there is a tool and it has either an image timestamp or an
            // override path; with only an override, TimeStampTicks becomes 0.
            if (masterTool != null && (masterTool.ImageUpdated.HasValue || filePathOverride != null))
            {
                this.FileInfo = new WcfFileTransferRequest()
                {
                    Type = ToolControlSystem.Enums.FileTypes.InventoryImage,
                    TypeIndex = masterTool.Id,
                    TimeStampTicks = masterTool.ImageUpdated.HasValue ? masterTool.ImageUpdated.Value.Ticks : 0,
                    DownloadFromService = true
                };
            }
        }
    }
}
