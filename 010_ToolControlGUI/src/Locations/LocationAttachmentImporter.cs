/*
 * Attachment importer for locations that adds the edit-info permission of the location type given
 * at construction to its required permissions, so the needed permission depends on which kind of
 * location is edited.
 */
using ToolControlGUI.Shared.FileManagement.Attachments;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using System.Collections.Generic;

namespace ToolControlGUI.Locations
{
	internal class LocationAttachmentImporter : AttachmentImporter
	{
		readonly LocationTypes mLocationType;

		public LocationAttachmentImporter(IDisplayManagerInfo info, WcfAttachmentInfoTransferRequest.ObjectTypes defaultObjectType, LocationTypes locationType) : base(info, defaultObjectType)
		{
			mLocationType = locationType;
		}

		protected override List<Permissions> GetImporterSpecificRequiredPermissions() => new List<Permissions>() { mLocationType.GetCanEditInfoPermission() };
	}
}
