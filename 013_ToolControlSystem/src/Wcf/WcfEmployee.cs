/*
 * An employee record that is sent over WCF and also raises property-change notifications for bound
 * UI. Most name-like setters notify only when the value actually changes, while HomeLocationId,
 * Email, CellPhone, Carrier, Badge, TemporaryBadge and Language notify on every assignment.
 * DisplayName is not derived automatically: after changing name parts, call DisplayNameRefresh,
 * which formats it and raises the notification; ToString returns it. Clone gives a shallow copy,
 * LogInfo a one-line dump, GetImageFileTransferInfo a request for the employee's image, and
 * GetHotLinkOptions the link menu entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfEmployee : NotifyPropertyChangedBase, ILoggable, IActiveScreenObject, IHotLinkListProvider, IImagePusherInfo
    {
        #region Data Members

        [DataMember, ExcludeFromUpdateTest] public int Id { get; set; }
        [DataMember] public bool Deactivated { get; set; }

        private string mLastName;
        /// <summary>
        /// Notifies only when the value differs, so assigning the same last name raises no event.
        /// </summary>
        [DataMember] public string LastName { get { return mLastName; } set { if (mLastName != value) { mLastName = value; OnPropertyChanged("LastName"); } } }

        private string mFirstName;
        [DataMember] public string FirstName { get { return mFirstName; } set { if (mFirstName != value) { mFirstName = value; OnPropertyChanged("FirstName"); } } }

        private string mMiddleInitial;
        [DataMember] public string MiddleInitial { get { return mMiddleInitial; } set { if (mMiddleInitial != value) { mMiddleInitial = value; OnPropertyChanged("MiddleInitial"); } } }

        private string mTitle;
        [DataMember] public string Title { get { return mTitle; } set { if (mTitle != value) { mTitle = value; OnPropertyChanged("Title"); } } }

        /// <summary>
        /// Plain auto-property without notification; it stays null until assigned or rebuilt by
        /// DisplayNameRefresh.
        /// </summary>
        [DataMember] public string DisplayName { get; set; }

        private string mCustomerId;
        [DataMember, IsDbNullable] public string CustomerId { get { return mCustomerId; } set { if (mCustomerId != value) { mCustomerId = value; OnPropertyChanged("CustomerId"); } } }

        private string mUserName;
        [DataMember, IsDbNullable] public string UserName { get { return mUserName; } set { if (mUserName != value) { mUserName = value; OnPropertyChanged("UserName"); } } }

        private Int32 mHomeLocationId;
        /// <summary>
        /// No change check here, so every assignment notifies even when the value is the same.
        /// </summary>
        [DataMember, IsDbForeignKey] public Int32 HomeLocationId { get { return mHomeLocationId; } set { mHomeLocationId = value; OnPropertyChanged("HomeLocationId"); } }

        [DataMember, IsDbNullable] public Int32? ShiftId { get; set; }

        private DateTime? mImageUpdated;
        [DataMember, IsDbNullable] public DateTime? ImageUpdated { get { return mImageUpdated; } set { if (mImageUpdated != value) { mImageUpdated = value; OnPropertyChanged("ImageUpdated"); } } }

        private string mEmail;
        [DataMember, IsDbNullable] public string Email { get { return mEmail; } set { mEmail = value; OnPropertyChanged("Email"); } }

        private string mCellPhone;
        [DataMember, IsDbNullable] public string CellPhone { get { return mCellPhone; } set { mCellPhone = value; OnPropertyChanged("CellPhone"); } }

        private int? mCarrier;
        [DataMember, IsDbNullable] public int? Carrier { get { return mCarrier; } set { mCarrier = value; OnPropertyChanged("Carrier"); } }

        private string mBadge;
        [DataMember, IsDbNullable] public string Badge
        {
            get
            {
                return mBadge;
            }
            set
            {
                mBadge = value;
                OnPropertyChanged("Badge");
            }
        }

        /// <summary>
        /// Prefers the permanent badge and falls back to the temporary one when Badge is null or
        /// empty. Example: Badge "" with a temporary badge "T1" gives "T1"; Badge "" with no
        /// temporary badge gives null.
        /// </summary>
        public string GetBadge()
        {
            if (!string.IsNullOrEmpty(Badge))
            {
                return Badge;
            }
            return TemporaryBadge?.Badge;
        }

        private WcfTemporaryBadge mTemporaryBadge;
        [DataMember, IsDbNullable] public WcfTemporaryBadge TemporaryBadge
        {
            get
            {
                return mTemporaryBadge;
            }
            set
            {
                mTemporaryBadge = value;
                OnPropertyChanged("TemporaryBadge");
            }
        }

        private Languages? mLanguage;
        [DataMember, IsDbNullable] public Languages? Language
        {
            get
            {
                return mLanguage;
            }
            set
            {
                mLanguage = value;
                OnPropertyChanged("Language");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the name from first name, middle initial, last name and title, then raises the
        /// notification explicitly because the DisplayName setter does not.
        /// </summary>
        public void DisplayNameRefresh()
        {
            this.DisplayName = EmployeeNameFormatter.FormatEmployeeName(this.FirstName, this.MiddleInitial,
                this.LastName, this.Title);
            this.OnPropertyChanged("DisplayName");
        }

        /// <summary>
        /// Returns null when DisplayName has never been set or refreshed.
        /// </summary>
        public override string ToString()
        {
            return this.DisplayName;
        }

        #endregion

        /// <summary>
        /// Shallow copy: TemporaryBadge is a reference type, so the clone and the original share
        /// the same badge object and changes through one show in the other.
        /// </summary>
        public WcfEmployee Clone()
        {
            return new WcfEmployee
            {
                Id = Id,
                Deactivated = Deactivated,
                LastName = LastName,
                FirstName = FirstName,
                MiddleInitial = MiddleInitial,
                Title = Title,
                DisplayName = DisplayName,
                CustomerId = CustomerId,
                UserName = UserName,
                HomeLocationId = HomeLocationId,
                ShiftId = ShiftId,
                ImageUpdated = ImageUpdated,
                Email = Email,
                CellPhone = CellPhone,
                Carrier = Carrier,
                Badge = Badge,
                TemporaryBadge = TemporaryBadge,
                Language = Language
            };
        }

        /// <summary>
        /// Language, ImageUpdated, Carrier and TemporaryBadge appear only when set; Email,
        /// CellPhone and Badge are always written, empty when null. DisplayName and ShiftId are not
        /// logged.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder log = new StringBuilder();
            log.Append($"{nameof(Id)} = {Id}; ");
            log.Append($"{nameof(Deactivated)} = {Deactivated}; ");
            log.Append($"{nameof(LastName)} = {LastName}; ");
            log.Append($"{nameof(FirstName)} = {FirstName}; ");
            log.Append($"{nameof(MiddleInitial)} = {MiddleInitial}; ");
            log.Append($"{nameof(Title)} = {Title}; ");
            log.Append($"{nameof(HomeLocationId)} = {HomeLocationId}; ");
            log.Append($"{nameof(CustomerId)} = {CustomerId}; ");
            log.Append($"{nameof(UserName)} = {UserName}; ");
            if (Language != null)
            {
                log.Append($"{nameof(Language)} = {Language.Value}; ");
            }
            if (ImageUpdated != null)
            {
                log.Append($"{nameof(ImageUpdated)} = {ImageUpdated}; ");
            }
            log.Append($"{nameof(Email)} = {Email}; ");
            log.Append($"{nameof(CellPhone)} = {CellPhone}; ");
            if(Carrier != null)
            {
                log.Append($"{nameof(Carrier)} = {Carrier.Value}; ");
            }
            log.Append($"{nameof(Badge)} = {Badge}; ");
            if (TemporaryBadge != null)
            {
                log.Append($"{nameof(TemporaryBadge)} = {TemporaryBadge.LogInfo()}; ");
            }

            return log.ToString();
        }

        /// <summary>
        /// Reads ImageUpdated.Value, which throws InvalidOperationException when ImageUpdated is
        /// null, so call this only for an employee with an image timestamp; the ticks and Id
        /// identify the image version.
        /// </summary>
        public WcfFileTransferRequest GetImageFileTransferInfo()
        {
            return new WcfFileTransferRequest
            {
                Type = FileTypes.EmployeeImage,
                TypeIndex = Id,
                TimeStampTicks = ImageUpdated.Value.Ticks
            };
        }
        
        /// <summary>
        /// Returns an empty list, never null, for multi-selection; for a single selection, one jump
        /// link to this employee at its home location.
        /// </summary>
        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            var list = new List<HotLinkOption>();
            if(isSingleSelection)
            {
                list.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Employee, this.Id, this.HomeLocationId));
            }
            return list;
        }
    }
}
