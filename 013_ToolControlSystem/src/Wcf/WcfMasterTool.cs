/*
 * Holds a master tool definition as a serializable data contract. It carries a part number,
 * description, issue behaviour, image timestamp, nullable reference ids for issue unit and
 * issue/return verification, a tag, a default tolerance and two flags. Most setters compare the
 * new value with the backing field and call OnPropertyChanged only on a real change; Deactivated
 * is a plain auto-property and raises nothing. Clone rebuilds a copy through those setters, and
 * AddLogInfo supplies this type's fields to the base class's logging. GetImageFileTransferInfo
 * builds an image transfer request keyed by Id and image timestamp, and GetHotLinkOptions offers a
 * jump link to this tool only for a single selection.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.DisplayClasses;

namespace ToolControlSystem.Wcf
{
    [Serializable, System.Runtime.Serialization.DataContract]
	public class WcfMasterTool : AbstractWcfObjectWithUserDefinedFields, IActiveScreenObject, IImagePusherInfo, IHotLinkListProvider
	{

		#region Properties
        /// <summary>
        /// Using nameof keeps the notified name in step with the property if it is renamed.
        /// Assigning the current value raises nothing.
        /// </summary>
        [ExcludeFromUpdateTest, System.Runtime.Serialization.DataMember]
		public int Id 
        {
            get { return this.mId; }
            set
            {
                if (this.mId != value)
                {
                    this.mId = value;
                    OnPropertyChanged(nameof(Id));
                }
            }
		}

        [System.Runtime.Serialization.DataMember]
		public bool Deactivated { get; set; }

        [System.Runtime.Serialization.DataMember]
		public string PartNumber
        {
            get { return this.mPartNumber; }
            set
            {
                // String != compares contents, so assigning an equal string held in a different
                // instance raises no notification.
                if (this.mPartNumber != value)
                {
                    this.mPartNumber = value;
                    OnPropertyChanged(nameof(PartNumber));
                }
            }
        }

        [System.Runtime.Serialization.DataMember]
		public string Description
        {
            get { return this.mDescription; }
            set
            {
                if (this.mDescription != value)
                {
                    this.mDescription = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        [ExcludeFromUpdateTest, System.Runtime.Serialization.DataMember]
		public IssueBehavior IssueBehavior
        {
            get { return this.mIssueBehavior; }
            set
            {
                if (this.mIssueBehavior != value)
                {
                    this.mIssueBehavior = value;
                    OnPropertyChanged(nameof(IssueBehavior));
                }
            }
        }

        [System.Runtime.Serialization.DataMember]
		public DateTime? ImageUpdated
        {
            get { return this.mImageUpdated; }
            set
            {
                // This is a lifted comparison on DateTime?: null to null is no change, while null
                // to any timestamp is a change.
                if (this.mImageUpdated != value)
                {
                    this.mImageUpdated = value;
                    OnPropertyChanged(nameof(ImageUpdated));
                }
            }
        }

        /// <summary>
        /// A null value means no reference is set; AddLogInfo omits null values for this property
        /// and the next two.
        /// </summary>
        [IsDbForeignKey, System.Runtime.Serialization.DataMember]
        public int? IssueUnit
        {
            get { return this.mIssueUnit; }
            set
            {
                if (this.mIssueUnit != value)
                {
                    this.mIssueUnit = value;
                    OnPropertyChanged(nameof(IssueUnit));
                }
            }
        }

        [IsDbForeignKey, System.Runtime.Serialization.DataMember]
        public int? ReturnVerify
        {
            get { return this.mReturnVerify; }
            set
            {
                if (this.mReturnVerify != value)
                {
                    this.mReturnVerify = value;
                    OnPropertyChanged(nameof(ReturnVerify));
                }
            }
        }

        [IsDbForeignKey, System.Runtime.Serialization.DataMember]
        public int? IssueVerify
        {
            get { return this.mIssueVerify; }
            set
            {
                if (this.mIssueVerify != value)
                {
                    this.mIssueVerify = value;
                    OnPropertyChanged(nameof(IssueVerify));
                }
            }
        }

        [IsDbNullable, System.Runtime.Serialization.DataMember]
        public string Tag
        {
            get { return this.mTag; }
            set
            {
                if (this.mTag != value)
                {
                    this.mTag = value;
                    OnPropertyChanged(nameof(Tag));
                }
            }
        }

        [IsDbNullable, System.Runtime.Serialization.DataMember]
        public int? DefaultTolerance
        {
            get { return this.mDefaultTolerance; }
            set
            {
                // The operands are in the reverse order from the other setters, but the comparison
                // and its effect are the same.
                if (value != this.mDefaultTolerance)
                {
                    this.mDefaultTolerance = value;
                    OnPropertyChanged(nameof(DefaultTolerance));
                }
            }
        }

        [System.Runtime.Serialization.DataMember]
        public bool RecordChildEvents
        {
            get { return mRecordChildEvents; }
            set
            {
                if (value != mRecordChildEvents)
                {
                    mRecordChildEvents = value;
                    OnPropertyChanged(nameof(RecordChildEvents));
                }
            }
        }

        [System.Runtime.Serialization.DataMember]
        public bool StatusOnTemplateMismatch
        {
            get { return mStatusOnTemplateMismatch; }
            set
            {
                if (value != mStatusOnTemplateMismatch)
                {
                    mStatusOnTemplateMismatch = value;
                    OnPropertyChanged(nameof(StatusOnTemplateMismatch));
                }
            }
        }

        /// <summary>
        /// DisplayName reads the same field as PartNumber, but it has no change notification of its
        /// own; only PartNumber is raised when the part number changes.
        /// </summary>
        public string DisplayName => this.mPartNumber;
        #endregion Properties

        #region public interface
		/// <summary>
		/// Every value passes through the setters, so the new instance raises its own change
		/// notifications while it is built. UserDefinedFields gets a new array holding the same
		/// elements, and ToArray throws if UserDefinedFields is null.
		/// </summary>
		public WcfMasterTool Clone()
		{
            return new WcfMasterTool()
            {
                Id = this.Id,
                Deactivated = this.Deactivated,
                PartNumber = this.PartNumber,
                Description = this.Description,
                IssueBehavior = this.IssueBehavior,
                ImageUpdated = this.ImageUpdated,
                IssueUnit = this.IssueUnit,
                ReturnVerify = this.ReturnVerify,
                IssueVerify = this.IssueVerify,
                Tag = this.Tag,
                DefaultTolerance = this.DefaultTolerance,
                RecordChildEvents = this.RecordChildEvents,
                StatusOnTemplateMismatch = this.StatusOnTemplateMismatch,

                UserDefinedFields = this.UserDefinedFields.ToArray()
            };
		}

        /// <summary>
        /// PartNumber and Description are always written; a null value becomes empty text after "=
        /// ". Tag and the nullable values are written only when present, and IssueBehavior is
        /// written by its enum name.
        /// </summary>
        protected override void AddLogInfo(StringBuilder info)
        {
            info.Append(string.Format("{0} = {1}; ", nameof(Id), Id));
            info.Append(string.Format("{0} = {1}; ", nameof(Deactivated), Deactivated));
            info.Append("PartNumber = " + PartNumber + "; ");
            info.Append("Description = " + Description + "; ");
            info.Append(string.Format("{0} = {1}; ", nameof(IssueBehavior), IssueBehavior));
            if (ImageUpdated.HasValue) info.Append(string.Format("{0} = {1}; ", nameof(ImageUpdated), ImageUpdated.Value));
            if (IssueUnit.HasValue) info.Append(string.Format("{0} = {1}; ", nameof(IssueUnit), IssueUnit.Value));
            if (ReturnVerify.HasValue) info.Append(string.Format("{0} = {1}; ", nameof(ReturnVerify), ReturnVerify.Value));
            if (IssueVerify.HasValue) info.Append(string.Format("{0} = {1}; ", nameof(IssueVerify), IssueVerify.Value));
            if (Tag != null) info.Append("Tag = " + Tag + "; ");
            if (DefaultTolerance.HasValue) info.Append(string.Format("{0} = {1}; ", nameof(DefaultTolerance), DefaultTolerance.Value));
            info.Append(string.Format("{0} = {1}; ", nameof(RecordChildEvents), RecordChildEvents));
            info.Append(string.Format("{0} = {1}; ", nameof(StatusOnTemplateMismatch), StatusOnTemplateMismatch));
        }

        /// <summary>
        /// ImageUpdated must have a value before this is called, because .Value throws
        /// InvalidOperationException when it is null. The tick count gives the request a timestamp
        /// that identifies which version of the image is meant.
        /// </summary>
        public WcfFileTransferRequest GetImageFileTransferInfo()
        {
            return new WcfFileTransferRequest()
            {
                Type = FileTypes.InventoryImage,
                TypeIndex = this.Id,
                TimeStampTicks = this.ImageUpdated.Value.Ticks
            };
        }

        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            var options = new List<HotLinkOption>();

            // With more than one item selected, the list comes back empty. The final constructor
            // argument is passed as -1.
            if (isSingleSelection)
            {
                options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.MasterTool, this.Id, -1));
            }

            return options;
        }
        #endregion public interface

        #region backing variables
        /// <summary>
        /// Deactivated has no backing field here because it is an auto-property.
        /// </summary>
        private int mId;
        private string mPartNumber;
        private string mDescription;
        private IssueBehavior mIssueBehavior;
        private DateTime? mImageUpdated;
        private int? mIssueUnit;
        private int? mReturnVerify;
        private int? mIssueVerify;
        private string mTag;
        private int? mDefaultTolerance;
        private bool mRecordChildEvents;
        private bool mStatusOnTemplateMismatch;
        #endregion backing variables
	}
}
