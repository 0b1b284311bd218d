/*
 * Defines the data contracts for attachments. One class holds the metadata of a stored file or
 * link. The request classes ask for an owner's attachment info, pull one attachment or push a new
 * one, where the owner is a tool, master tool, employee, location or group. The request classes
 * chain on top of WcfFileTransferRequest: each constructor fixes the file type to Attachment and
 * stores the owner's id in TypeIndex, and each LogInfo override extends its parent's text. An
 * extension method maps an owner type to its edit permission and throws for owners that have none.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Metadata for one attachment, which is either an uploaded file or a link; the public
    /// constructors decide which by filling either FileName or FileLink and passing null for the
    /// other.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfAttachmentFileInfo : ILoggable
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public int UpdatedByEmployeeId { get; set; }

        [DataMember]
        public DateTime DateUploaded { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public Uri FileLink { get; set; }

        public WcfAttachmentFileInfo(int id, string displayName, string description,int updatedByEmployeeId,FileInfo fileInfo, DateTime? dateUploaded = null)
            : this(id, displayName,description, updatedByEmployeeId, fileInfo, null, dateUploaded)
        {
        }

        public WcfAttachmentFileInfo(int id, string displayName, string description,int updatedByEmployeeId ,Uri linkInfo, DateTime? dateUploaded = null)
            : this(id, displayName,description, updatedByEmployeeId,null, linkInfo, dateUploaded)
        {
        }

        /// <summary>
        /// Only FileInfo.Name is kept, which is the final path segment without its directory. When
        /// no upload date is given, the current UTC time is used, so it records the moment of
        /// construction.
        /// </summary>
        private WcfAttachmentFileInfo(int id, string displayName,string description,int updatedByEmployeeId, FileInfo fileInfo, Uri linkInfo, DateTime? dateUploaded)
        {
            Id = id;
            DisplayName = displayName;
            Description = description;
            DateUploaded = dateUploaded ?? DateTime.UtcNow;
            UpdatedByEmployeeId = updatedByEmployeeId;
            FileName = fileInfo?.Name;
            FileLink = linkInfo;
        }

        //For serialization
        private WcfAttachmentFileInfo()
        {
        }

        /// <summary>
        /// Builds a semicolon-separated summary; FileLink and FileName are appended only when set,
        /// so a link attachment logs no FileName entry and a file attachment logs no FileLink
        /// entry.
        /// </summary>
        public string LogInfo()
        {
            var sb = new StringBuilder();
            sb.Append("DisplayName = " + this.DisplayName + "; ");
            sb.Append("Description = " + this.Description + "; ");
            sb.Append($"{nameof(DateUploaded)} = {this.DateUploaded}; ");
            sb.Append($"{nameof(UpdatedByEmployeeId)} = {this.UpdatedByEmployeeId}; ");
            if (this.FileLink != null)
                sb.Append($"{nameof(FileLink)} = {this.FileLink}; ");
            if (this.FileName != null)
                sb.Append("FileName = " + this.FileName + "; ");

            return sb.ToString();
        }
    }

    /// <summary> Base class for requests to use to pull a file off the server using WcfFileTransferRequest</summary>
    [Serializable]
    [DataContract]
    public class WcfAttachmentInfoTransferRequest : WcfFileTransferRequest
    {
        [DataMember]
        public ObjectTypes ObjectType { get; set; }

        [DataMember]
        public bool RecycleBin { get; set; }

        public enum ObjectTypes
        {
            MasterTool,
            Employee,
            Tool,
            Location,
            Group,
        }

        /// <summary>
        /// Without an explicit file name, the request targets attachmentInfo.json for the given
        /// owner.
        /// </summary>
        public WcfAttachmentInfoTransferRequest(ObjectTypes objectType, int objectId, bool recycleBin = false)
            : this(objectType, objectId, "attachmentInfo.json", recycleBin)
        {

        }

        /// <summary>
        /// Maps the attachment request onto the generic transfer fields: Type is always Attachment
        /// and the owner's id goes into TypeIndex, so an owner is identified by the pair ObjectType
        /// and TypeIndex.
        /// </summary>
        public WcfAttachmentInfoTransferRequest(ObjectTypes objectType, int objectId, string fileName, bool recycleBin = false)
        {
            this.Type = FileTypes.Attachment;
            this.ObjectType = objectType;
            this.TypeIndex = objectId;
            this.FileName = fileName;
            this.RecycleBin = recycleBin;
        }

        private WcfAttachmentInfoTransferRequest()
        {
        }

        public override void Validate()
        {
            // Runs before the base checks, so an out-of-range value such as (ObjectTypes)9 fails
            // with InvalidArgument and the message "Object type not defined: 9".
            if (!Enum.IsDefined(typeof(ObjectTypes), ObjectType))
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.InvalidArgument, ConditionLocations.WcfAttachmentInfoTransferRequest_Validate, String.Format("Object type not defined: {0}", (int)ObjectType)));
            }

            base.Validate();
        }

        public override string LogInfo()
        {
            // Appends ObjectType after the base text; RecycleBin is not logged.
            var sb = new StringBuilder(base.LogInfo());
            sb.Append($"{nameof(ObjectType)} = {ObjectType}; ");
            return sb.ToString();
        }
    }

    public static class WcfAttachmentInfoTransferRequestExtensions
    {
        /// <summary>
        /// Location throws NotSupportedException, and any value outside the enum reaches default
        /// and throws NotImplementedException, so callers must handle both exceptions.
        /// </summary>
        public static Permissions GetEditPermission(this WcfAttachmentInfoTransferRequest.ObjectTypes objectType)
        {
            switch (objectType)
            {
                case WcfAttachmentInfoTransferRequest.ObjectTypes.Employee:
                    return Permissions.EmployeeInfoEdit;
                case WcfAttachmentInfoTransferRequest.ObjectTypes.Group:
                    return Permissions.GroupInfoEdit;
                case WcfAttachmentInfoTransferRequest.ObjectTypes.Location:
                    throw new NotSupportedException(objectType.ToString());
                case WcfAttachmentInfoTransferRequest.ObjectTypes.MasterTool:
                    return Permissions.MasterToolsEdit;
                case WcfAttachmentInfoTransferRequest.ObjectTypes.Tool:
                    return Permissions.ToolCanEditInfo;
                default:
                    throw new NotImplementedException(objectType.ToString());
            }
        }
    }

    /// <summary>
    /// Asks for one specific attachment, identified by AttachmentId together with the owner type
    /// and id; RecycleBin is always false here.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfAttachmentPullRequest : WcfAttachmentInfoTransferRequest
    {
        [DataMember]
        public int AttachmentId { get; set; }

        public WcfAttachmentPullRequest(WcfAttachmentInfoTransferRequest.ObjectTypes objectType, int objectId, int attachmentId, string fileName)
            : base(objectType, objectId, fileName, false)
        {
            this.AttachmentId = attachmentId;
        }

        public override string LogInfo()
        {
            var sb = new StringBuilder(base.LogInfo());
            sb.Append($"{nameof(AttachmentId)} = {AttachmentId}; ");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Upload request that carries a display name, a description and the uploader's employee id
    /// alongside the owner and file name; RecycleBin is always false here.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfAttachmentPushRequest : WcfAttachmentInfoTransferRequest
    {
        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public int UploadedByEmployeeId { get; set; }


        public WcfAttachmentPushRequest(WcfAttachmentInfoTransferRequest.ObjectTypes objectType, int objectId, string displayName,string description ,int uploadedByEmployeeId ,string fileName)
            : base(objectType, objectId, fileName, false)
        {
            this.DisplayName = displayName;
            this.Description = description;
            this.UploadedByEmployeeId = uploadedByEmployeeId;
        }

        public override string LogInfo()
        {
            var sb = new StringBuilder(base.LogInfo());
            sb.Append("DisplayName = " + this.DisplayName + "; ");
            sb.Append("Description = " + this.Description + "; ");
            sb.Append($"{nameof(UploadedByEmployeeId)} = {UploadedByEmployeeId}; ");
            return sb.ToString();
        }
    }
}
