/*
 * Attachment view model for locations whose edit permission and importer permission follow the
 * current location type. That type is set by the typed CreateNew or by SelectedObjectChanged;
 * until one of them runs, and whenever the selection is null, it is OrgLocation.
 */
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared.FileManagement.Attachments;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations
{
	public class LocationAttachmentsVM : AttachmentsVM, ILocationChildEditor, IObjectEditorSubUI
	{
		LocationTypes mLocationType = LocationTypes.OrgLocation;
		public override Permissions EditPermission => mLocationType.GetCanEditInfoPermission();

		public LocationAttachmentsVM(IDisplayManagerInfo info) : base(info, WcfAttachmentInfoTransferRequest.ObjectTypes.Location, false) { }

		protected override void ImporterLauncher(WcfAttachmentInfoTransferRequest.ObjectTypes objectType, bool[] permissions)
		{
			new LocationAttachmentImporter(mInfo, objectType, mLocationType).StartImportProcessWithPermissionsCheck(permissions);
		}

		public void CreateNew(LocationTypes type, int homeLocationId, bool[] permissions)
		{
			mLocationType = type;
			base.CreateNew(homeLocationId, permissions);
		}

		/// <summary>
		/// Creating without a type is refused, so callers must use the overload taking
		/// LocationTypes.
		/// </summary>
		public override void CreateNew(int locationId, bool[] permissions)
		{
			throw new System.NotSupportedException("Location Type is required");
		}

		public void SelectedObjectChanged(LocationTreeDisplay selectedObject)
		{
			mLocationType = selectedObject?.LocationType ?? LocationTypes.OrgLocation;
		}
	}
}
