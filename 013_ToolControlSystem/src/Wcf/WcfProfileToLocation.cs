/*
 * Carries an owner, profile and location ID triple as a WCF data contract, and renders all three
 * as one log fragment ending in a semicolon.
 */
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfProfileToLocation : ILoggable
    {
        [DataMember]
        public int OwnerID { get; set; }

        [DataMember]
        public int ProfileID { get; set; }

        [DataMember]
        public int LocationID { get; set; }

        public string LogInfo()
        {
            // IDs 1, 2 and 3 give "OwnerID: 1, ProfileID: 2, LocationID: 3; " on a single line.
            return $"{nameof(OwnerID)}: {OwnerID}, {nameof(ProfileID)}: {ProfileID}, {nameof(LocationID)}: {LocationID}; ";
        }
    }
}
