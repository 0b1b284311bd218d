/*
 * Serializable data contract that carries the sync state of one drawer on one device location:
 * pocket data, pallets and drawer data. LogInfo summarises the lists by their counts instead of
 * their contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    // ReSharper disable once InconsistentNaming
    public class WcfDeviceDrawerSyncInfo
    {
        [DataMember] public List<WcfPocketSyncData> PocketInfo { get; set; }
        [DataMember] public List<WcfPallet> PalletInfo { get; set; }
        [DataMember] public int Drawer { get; set; }
        [DataMember] public int DeviceLocationID { get; set; }

        [DataMember] public WcfDrawerData DrawerData { get; set; }
        
        public string LogInfo()
        {
            StringBuilder retInfo = new StringBuilder();

            retInfo.Append($"{nameof(DeviceLocationID)} = {DeviceLocationID}; ");
            retInfo.Append($"{nameof(Drawer)} = {Drawer}; ");
            // When a list is null, the null-conditional Count is null and concatenates as nothing,
            // so the output reads "PocketInfo count = ; " rather than 0.
            retInfo.Append("PocketInfo count = " + PocketInfo?.Count + "; ");
            retInfo.Append("PalletInfo count = " + PalletInfo?.Count + "; ");
            // A missing DrawerData is written as the literal word null, unlike the list counts
            // above, which are left blank.
            retInfo.Append("DrawerData = " + (DrawerData?.LogInfo() ?? "null") + "; ");

            return retInfo.ToString();
        }
    }
}
