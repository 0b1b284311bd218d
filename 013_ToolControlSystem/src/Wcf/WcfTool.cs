/*
 * Carries one tool's record as a data contract. It holds integer links to master, default,
 * location, pocket and parent records, plus customer, serial and user text, a quantity, and an
 * optional threshold, colour and tag. Only the properties backed by private fields compare the new
 * value and call OnPropertyChanged; the auto-properties change without notifying. Constructors
 * either set every field, fill a new tool with defaults, set only the ID, or copy another tool
 * through the full constructor so every setter runs. LogInfo flattens the values into one line of
 * text, and GetTag resolves the tool's tag with a fallback to its master tool.
 */
using Common;
using System;
using System.Xml.Serialization;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [DataContract]
    [Serializable]
    public class WcfTool : NotifyPropertyChangedBase, IActiveObject, ILoggable
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public bool Deactivated { get; set; }
        [IsDbForeignKey]
        [DataMember]
        public int MasterToolID { get; set; }
        [IsDbForeignKey]
        [DataMember]
        public int DefaultToolID { get; set; }
        [IsDbForeignKey]
        [DataMember]
        public int HomeLocationID
        {
            get { return mHomeLocationID; }
            set
            {
                if (value != mHomeLocationID)
                {
                    mHomeLocationID = value;
                    OnPropertyChanged("HomeLocationID");
                }
            }
        }
        [IsDbForeignKey]
        [DataMember]
        public int DeviceLocationID { get; set; }
        [IsDbForeignKey]
        [IsDbNullable]
        [DataMember]
        public int? PocketID { get; set; }
        [IsDbForeignKey]
        [ExcludeFromUpdateTest]
        [DataMember]
        public int? ParentToolID { get; set; }
        [IsDbNullable]
        [DataMember]
        public string CustomerID
        {
            get { return mCustomerID; }
            set
            {
                if (mCustomerID != value)
                {
                    mCustomerID = value;
                    OnPropertyChanged("CustomerID");
                }
            }
        }
        [IsDbNullable]
        [DataMember]
        public string SerialNumber
        {
            get { return mSerialNumber; }
            set
            {
                if (mSerialNumber != value)
                {
                    mSerialNumber = value;
                    OnPropertyChanged("SerialNumber");
                }
            }
        }
        [IsDbNullable]
        [DataMember]
        public string User01
        {
            get { return mUser01; }
            set
            {
                if (mUser01 != value)
                {
                    mUser01 = value;
                    OnPropertyChanged("User01");
                }
            }
        }
        [IsDbNullable]
        [DataMember]
        public string User02
        {
            get { return mUser02; }
            set
            {
                if (mUser02 != value)
                {
                    mUser02 = value;
                    OnPropertyChanged("User02");
                }
            }
        }
        [DataMember]
        public decimal Quantity
        {
            get { return mQuantity; }
            set
            {
                if (mQuantity != value)
                {
                    mQuantity = value;
                    OnPropertyChanged("Quantity");
                }
            }
        }
        [IsDbNullable]
        [DataMember]
        public decimal? QuantityThreshold
        {
            get { return mQuantityThreshold; }
            set
            {
                if (mQuantityThreshold != value)
                {
                    mQuantityThreshold = value;
                    OnPropertyChanged("QuantityThreshold");
                }
            }
        }
        [IsDbNullable]
        [DataMember]
        public int? ColorTag
        {
            get { return mColorTag; }
            set
            {
                if (mColorTag != value)
                {
                    mColorTag = value;
                    OnPropertyChanged("ColorTag");
                }
            }
        }
        /// <summary>
        /// Blank or whitespace-only text is stored as null, so GetTag falls back to the master
        /// tool's tag. The inequality check runs on the raw value, so assigning "  " while the tag
        /// is already null still stores null and raises a Tag change.
        /// </summary>
        [IsDbNullable]
        [DataMember]
        public string Tag
        {
            get { return mTag; }
            set
            {
                if (mTag != value)
                {
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        mTag = null;
                    }
                    else
                    {
                        mTag = value;
                    }
                    OnPropertyChanged("Tag");
                }
            }
        }

        /// <summary>
        /// Builds "Name = value; " pairs in a fixed order. Nullable numbers are left out when they
        /// have no value. String fields are always written and show nothing after the equals sign
        /// when null, for example "SerialNumber = ; ".
        /// </summary>
        public string LogInfo()
        {
            StringBuilder myInfo = new StringBuilder();
            myInfo.Append(string.Format("{0} = {1}; ", nameof(ID), ID));
            myInfo.Append(string.Format("{0} = {1}; ", nameof(Deactivated), Deactivated));
            myInfo.Append(string.Format("{0} = {1}; ", nameof(MasterToolID), MasterToolID));
            myInfo.Append(string.Format("{0} = {1}; ", nameof(DefaultToolID), DefaultToolID));
            myInfo.Append(string.Format("{0} = {1}; ", nameof(HomeLocationID), HomeLocationID));
            myInfo.Append(string.Format("{0} = {1}; ", nameof(DeviceLocationID), DeviceLocationID));
            if (ParentToolID != null)
            {
                myInfo.Append(string.Format("{0} = {1}; ", nameof(ParentToolID), ParentToolID.Value));
            }
            if (PocketID != null)
            {
                myInfo.Append(string.Format("{0} = {1}; ", nameof(PocketID), PocketID.Value));
            }
            myInfo.Append(string.Format("{0} = {1}; ", nameof(CustomerID), CustomerID));
            myInfo.Append(string.Format("{0} = {1}; ", nameof(SerialNumber), SerialNumber));
            myInfo.Append(string.Format("{0} = {1}; ", nameof(User01), User01));
            myInfo.Append(string.Format("{0} = {1}; ", nameof(User02), User02));
            myInfo.Append(string.Format("{0} = {1}; ", nameof(Quantity), Quantity));
            if (QuantityThreshold != null)
            {
                myInfo.Append(string.Format("{0} = {1}; ", nameof(QuantityThreshold), QuantityThreshold.Value));
            }
            if (ColorTag != null)
            {
                // The colour is written in uppercase hex, so a ColorTag of 255 logs as "ColorTag =
                // FF; ".
                myInfo.Append(string.Format("{0} = {1:X}; ", nameof(ColorTag), ColorTag.Value));
            }
            myInfo.Append(string.Format("{0} = {1}; ", nameof(Tag), Tag));
            return myInfo.ToString();
        }

        #region Constructors

        /// <summary>
        /// This constructor is parameterless and private, so code outside the class must use one of
        /// the public constructors.
        /// </summary>
        private WcfTool()
        {
        }

        /// <summary>
        /// Assigns through the properties, so the notifying setters run and a blank tag is
        /// normalized to null.
        /// </summary>
        public WcfTool(int id, bool deactivated, int masterToolId, int defaultToolId, int homeLocationId,
            int deviceLocationId, int? pocketId, int? parentToolId, string customerId, string serialNumber,
            string user01, string user02, decimal quantity, decimal? quantityThreshold, int? colorTag, string tag)
        {
            ID = id;
            Deactivated = deactivated;
            MasterToolID = masterToolId;
            DefaultToolID = defaultToolId;
            HomeLocationID = homeLocationId;
            DeviceLocationID = deviceLocationId;
            PocketID = pocketId;
            ParentToolID = parentToolId;
            CustomerID = customerId;
            SerialNumber = serialNumber;
            User01 = user01;
            User02 = user02;
            Quantity = quantity;
            QuantityThreshold = quantityThreshold;
            ColorTag = colorTag;
            Tag = tag;
        }

        /// <summary>
        /// Builds a new tool with defaults: ID -1 unless one is given, quantity 1, and the home
        /// location taken from the device location when none is passed. For example, new WcfTool(5,
        /// 7, 12) yields ID -1, MasterToolID 5, DefaultToolID 7, DeviceLocationID 12 and
        /// HomeLocationID 12. Deactivated, ParentToolID and the text fields keep their type
        /// defaults.
        /// </summary>
        public WcfTool(int masterToolId, int defaultToolId, int deviceLocationId, int? homeLocationId = null,
            int? pocketId = null, int id = -1)
        {
            ID = id;
            Quantity = 1;
            HomeLocationID = homeLocationId ?? deviceLocationId;
            MasterToolID = masterToolId;
            DefaultToolID = defaultToolId;
            DeviceLocationID = deviceLocationId;
            PocketID = pocketId;
        }

        /// <summary>
        /// Sets only the ID, and every other property keeps its type default. That includes
        /// Quantity 0, rather than the 1 used by the constructor above.
        /// </summary>
        public WcfTool(int id)
        {
            ID = id;
        }

        /// <summary>
        /// Copies by passing each property of the source into the full constructor. Every copied
        /// value is a value type or a string, so the copy shares nothing mutable with the source. A
        /// null toolToCopy throws before any field is set.
        /// </summary>
        public WcfTool(WcfTool toolToCopy)
            : this(toolToCopy.ID, toolToCopy.Deactivated, toolToCopy.MasterToolID, toolToCopy.DefaultToolID,
                toolToCopy.HomeLocationID, toolToCopy.DeviceLocationID, toolToCopy.PocketID, toolToCopy.ParentToolID,
                toolToCopy.CustomerID, toolToCopy.SerialNumber, toolToCopy.User01, toolToCopy.User02,
                toolToCopy.Quantity, toolToCopy.QuantityThreshold, toolToCopy.ColorTag, toolToCopy.Tag)
        {
        }
        #endregion

        #region private members
        /// <summary>
        /// These backing fields exist only for the properties that raise change notifications; the
        /// rest are auto-properties.
        /// </summary>
        private int mHomeLocationID;
        private string mCustomerID;
        private string mSerialNumber;
        private string mUser01;
        private string mUser02;
        private decimal mQuantity;
        private decimal? mQuantityThreshold;
        private int? mColorTag;
        private string mTag;
        #endregion
    }

    public static class WcfToolExtensions
    {
        /// <summary>
        /// Returns the tool's own tag, or the master tool's tag when the tool has none. Because the
        /// Tag setter turns blank text into null, a blank tool tag also falls back. masterTool is
        /// only read when tool.Tag is null.
        /// </summary>
        public static string GetTag(this WcfTool tool, WcfMasterTool masterTool)
        {
            return tool.Tag ?? masterTool.Tag;
        }

    }
}
