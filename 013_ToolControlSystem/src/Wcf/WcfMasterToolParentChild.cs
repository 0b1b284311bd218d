/*
 * Links a parent master tool to a child master tool, optionally per location-generic id, with a
 * minimum and an optional reload quantity. Quantities are rounded to two decimals as they are
 * stored. IsUnique decides whether two links clash, treating a null location as -1. ShallowCopy
 * rebuilds an instance through the public constructor.
 */
using ToolControlSystem.Interfaces;
using System;
using System.Collections.Generic;
using System.Text;

namespace ToolControlSystem.Wcf
{
    [Serializable, System.Runtime.Serialization.DataContract]
    public class WcfMasterToolParentChild : ILoggable
    {
        #region backing variables

        private decimal mMinQuantity;
        private decimal? mReloadQuantity;
        #endregion backing variables

        #region  constructors

        /// <summary>
        /// Because this constructor is private, outside code must supply parent and child ids
        /// through the public constructor.
        /// </summary>
        private WcfMasterToolParentChild() { }

        /// <summary>
        /// The minimum quantity defaults to 1 and the reload quantity to null.
        /// </summary>
        public WcfMasterToolParentChild(int parentId, int childId, int? locationGenericsId, decimal minQuantity = 1, decimal? reloadQuantity = null)
        {
            this.ParentId = parentId;
            this.ChildId = childId;
            this.LocationGenericsId = locationGenericsId;
            this.MinQuantity = minQuantity;
            this.ReloadQuantity = reloadQuantity;
        }
        #endregion  constructors

        #region  Properties

        [System.Runtime.Serialization.DataMember]
        public int ParentId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int ChildId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int? LocationGenericsId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public decimal MinQuantity
        {
            get { return mMinQuantity; }
            set
            {
                // The incoming value is compared unrounded, then stored rounded with Math.Round's
                // default to-even midpoint rule. For example, 1.005 is stored as 1.00 and 1.015 as
                // 1.02.
                if (mMinQuantity != value)
                {
                    mMinQuantity = Math.Round(value, 2);
                }
            }
        }

        [System.Runtime.Serialization.DataMember]
        public decimal? ReloadQuantity
        {
            get { return mReloadQuantity; }
            set
            {
                if (mReloadQuantity != value)
                {
                    // Null is kept as null, and only a present value is rounded.
                    if (value == null)
                    {
                        mReloadQuantity = null;
                    }
                    else
                    {
                        mReloadQuantity = Math.Round(value.Value, 2);
                    }
                }
            }
        }
        #endregion  Properties

        #region  Methods

        public string LogInfo()
        {
            StringBuilder info = new StringBuilder();
            info.Append(string.Format("{0} = {1}; ", nameof(ParentId), ParentId));
            info.Append(string.Format("{0} = {1}; ", nameof(ChildId), ChildId));
            info.Append(string.Format("{0} = {1}; ", nameof(LocationGenericsId), LocationGenericsId));
            info.Append(string.Format("{0} = {1}; ", nameof(MinQuantity), MinQuantity));
            if (ReloadQuantity.HasValue) info.Append(string.Format("{0} = {1}; ", nameof(ReloadQuantity), ReloadQuantity.Value));
            return info.ToString();
        }

        public WcfMasterToolParentChild ShallowCopy()
        {
            return new WcfMasterToolParentChild(this.ParentId, this.ChildId, this.LocationGenericsId, this.MinQuantity, this.ReloadQuantity);
        }

        public bool IsUnique(WcfMasterToolParentChild other)
        {
            return IsUnique(other.ParentId, other.ChildId, other.LocationGenericsId);
        }

        /// <summary>
        /// The result is false only when parent, child and location all match, with null read as
        /// -1. So (5, 9, null) against (5, 9, -1) gives false, (5, 9, 3) against (5, 9, null) gives
        /// true, and a link compared with itself gives false.
        /// </summary>
        public bool IsUnique(int parentId, int childId, int? locationGenericsId)
        {
            if (this.ParentId == parentId && this.ChildId == childId)
            {
                return this.LocationGenericsId.GetValueOrDefault(-1) != locationGenericsId.GetValueOrDefault(-1);
            }

            return true;
        }
        #endregion  Methods
    }
}
