/*
 * Serializable data contract that groups the sync info for the sub-locations under one location
 * id.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    // ReSharper disable once InconsistentNaming
    public class WcfDeviceSubLocationSyncInfo
    {
        [DataMember] public int LocationId { get; set; }
        [DataMember] public List<WcfDeviceLocationSyncInfo> SubLocations { get; set; }
    }
}
