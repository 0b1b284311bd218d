using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// A verification that an employee confirms when issuing or returning a tool.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfVerification : Common.NotifyPropertyChangedBase, ILoggable, IScreenObject, I_IdObject, IImagePusherInfo
    {
        private WcfCustomText mCustomText;
        [DataMember] public WcfCustomText CustomText
        {
            get { return mCustomText; }
            set { mCustomText = value; OnPropertyChanged(nameof(CustomText)); }
        }
        private string mDescription;
        [DataMember] public string Description
        {
            get { return mDescription; }
            set { mDescription = value; OnPropertyChanged(nameof(Description)); }
        }
        private bool mDualUserVerify;
        [DataMember] public bool DualUserVerify
        {
            get { return mDualUserVerify; }
            set { mDualUserVerify = value; OnPropertyChanged(nameof(DualUserVerify)); }
        }
        private int mId;
        [ExcludeFromUpdateTest]
        [DataMember] public int Id
        {
            get { return mId; }
            set { mId = value; OnPropertyChanged(nameof(Id)); }
        }
        /// <summary>
        /// The image capture flag of <see cref="Options"/>, which is what the database stores.
        /// </summary>
        [DataMember] public bool ImageCapture
        {
            get { return Options.HasFlag(VerificationOptions.ImageCapture); }
            set { Options = value ? Options | VerificationOptions.ImageCapture : Options & ~VerificationOptions.ImageCapture; OnPropertyChanged(nameof(ImageCapture)); }
        }
        private DateTime? mImageUpdated;
        [DataMember] public DateTime? ImageUpdated
        {
            get { return mImageUpdated; }
            set { mImageUpdated = value; OnPropertyChanged(nameof(ImageUpdated)); }
        }
        private string mName;
        [DataMember] public string Name
        {
            get { return mName; }
            set { mName = value; OnPropertyChanged(nameof(Name)); }
        }
        private VerificationOptions mOptions;
        [DataMember] public VerificationOptions Options
        {
            get { return mOptions; }
            set { mOptions = value; OnPropertyChanged(nameof(Options)); }
        }
        private DateTime? mSoundUpdated;
        [DataMember] public DateTime? SoundUpdated
        {
            get { return mSoundUpdated; }
            set { mSoundUpdated = value; OnPropertyChanged(nameof(SoundUpdated)); }
        }

        public string DisplayName => Name;

        /// <summary>
        /// ImageUpdated must have a value; its ticks are the version of the image.
        /// </summary>
        public WcfFileTransferRequest GetImageFileTransferInfo()
        {
            return new WcfFileTransferRequest()
            {
                Type = FileTypes.VerificationImage,
                TypeIndex = this.Id,
                TimeStampTicks = this.ImageUpdated.Value.Ticks
            };
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(CustomText)} = {CustomText?.LogInfo()}; ");
            sb.Append($"{nameof(Description)} = {Description}; ");
            sb.Append($"{nameof(DualUserVerify)} = {DualUserVerify}; ");
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(ImageCapture)} = {ImageCapture}; ");
            sb.Append($"{nameof(ImageUpdated)} = {ImageUpdated}; ");
            sb.Append($"{nameof(Name)} = {Name}; ");
            sb.Append($"{nameof(Options)} = {Options}; ");
            sb.Append($"{nameof(SoundUpdated)} = {SoundUpdated}; ");
            return sb.ToString();
        }
    }
}
