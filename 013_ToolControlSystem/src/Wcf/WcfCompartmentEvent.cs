using Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

using Log = Common.Log; // making my job easier.

namespace ToolControlSystem.Wcf
{
    #region Classes that represent records from the database
    /// <summary>
    /// Holds a compartment's event list as compact JSON. A null payload means the row was deleted.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfCompartmentEvent : ILoggable
    {
        /// <summary>
        /// This is a cache only; after remoting, EventData rebuilds it from DataSerialized.
        /// </summary>
        [NonSerialized]
        private CompartmentEventsData mEventData;

        public WcfCompartmentEvent(int compartmentID, string dataSerialized)
        {
            CompartmentID = compartmentID;
            DataSerialized = dataSerialized;
        }

        public WcfCompartmentEvent(int compartmentID)
        {
            CompartmentID = compartmentID;
            DataSerialized = null;
        }

        public WcfCompartmentEvent(int compartmentID, List<CompartmentEvent> events)
        {
            CompartmentID = compartmentID;
            mEventData = new CompartmentEventsData { Events = events };
            // The JSON is written without indentation, and the short property names keep the
            // stored payload small.
            DataSerialized = JsonConvert.SerializeObject(mEventData, Formatting.None);
        }

        protected WcfCompartmentEvent() { }

        [ExcludeFromUpdateTest]
        [IsDbForeignKey]
        [DataMember]
        public int CompartmentID { get; set; }
        [DataMember]
        [ExcludeFromStringCleanup]
        public string DataSerialized { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(CompartmentID)} = {CompartmentID}; ");
            sb.Append("DataSerialized = " + DataSerialized + "; ");

            return sb.ToString();
        }

        [ExcludeFromUpdateTest]
        [ExcludeFromMatchTest]
        public CompartmentEventsData EventData
        {
            get
            {
                // Deserialized lazily, once. The cache is not invalidated when DataSerialized is
                // set later.
                if (mEventData == null && DataSerialized != null)
                {
                    mEventData = DeserializeCompartmentEvents(DataSerialized);
                }
                return mEventData;
            }
        }

        public static CompartmentEventsData DeserializeCompartmentEvents(string serialized)
        {
            return JsonConvert.DeserializeObject<CompartmentEventsData>(serialized);
        }
        // Delete is flagged on the syncdata table as a null value in the
        // DataSerialized field
        // The WCF client treats this identically to a table sync addition or change
        //  (treats it as a "row update* but the content happens to be practically an empty value)
        //  and the WCF server always ignores incoming UpdateDtTm argument and uses
        //  its own time recording as the authority.
        [ExcludeFromUpdateTest]
        [ExcludeFromMatchTest]
        public bool Delete { get { return DataSerialized == null; } }
    }

    // Have to do some custom serialization and deserialization to maintain minimal footprint
    public class CompartmentEventsData
    {
        /// <summary>
        /// The short JSON key names are part of the stored format; renaming them breaks records
        /// that have already been saved.
        /// </summary>
        [JsonProperty("E")]
        public List<CompartmentEvent> Events { get; set; }
    }

    public class CompartmentEvent
    {
        [JsonProperty("EA")]
        public int EventAction { get; set; }
        [JsonProperty("SI")]
        public int SecondaryId { get; set; }
        [JsonProperty("TS")]
        public DateTime TimeStamp { get; set; }
    }

    public static class WcfCompartmentEventExtensions
    {
        //Only these LogAction events trigger compartment events
        public static bool IsCompartmentEvent(this LogActions action)
        {
            // Compartment audits (confirmed or with exception) and return are the only actions that produce
            // compartment events.
            if ((action == LogActions.CompartmentAuditConfirmed ||
                 action == LogActions.CompartmentAuditException) ||
                 action == LogActions.ToolReturned)
            {
                return true;
            }

            return false;
        }

        //If this LogAction is a compartment event,
        //retrieve the stored SecondaryId in the event data.
        public static int GetCompartmentEventSecondaryId(this WcfEventLog eventLog)
        {
            LogActions action = eventLog.Action;
            if (action == LogActions.CompartmentAuditConfirmed ||
               action == LogActions.CompartmentAuditException)
            {
                // Only the compartment audit actions carry a secondary id (the audit type); every other action, or a missing
                // id, gives -1.
                return eventLog.DataIDIs ?? -1;
            }

            return -1;
        }

        public static bool IsAccessEvent(this LogActions action)
        {
            if (action == LogActions.ToolReturned) return true;

            return false;
        }
    }
    #endregion
}
