using System.Runtime.Serialization;
using System.Text;

namespace ToolControlSystem.Wcf
{
    #region Classes that represent records from the database
    /// <summary>
    /// For sending Compartment updates.
    /// FlexLinkWcfService updates data with this information.
    /// The client uses whichever values are needed based on whether
    /// the sync is for cabinets or clients.
    /// </summary>
    [DataContract]
    public class WcfCompartmentSyncData
    {
        /// <summary>
        /// The private constructor exists for serialization only; callers must supply a compartment
        /// and its local id.
        /// </summary>
        private WcfCompartmentSyncData() { }

        public WcfCompartmentSyncData(WcfCompartment compartment, int localCompartmentID)
        {
            Compartment = compartment;
            LocalCompartmentID = localCompartmentID;
        }

        [DataMember]
        public WcfCompartment Compartment { get; set; }

        [DataMember]
        public int LocalCompartmentID { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            // The compartment may be null and is then logged as empty. AppendLine ends the entry
            // with a newline, unlike the other LogInfo methods.
            sb.AppendLine($"{nameof(Compartment)} (LocalID {LocalCompartmentID}) = {Compartment?.LogInfo()}; ");

            return sb.ToString();
        }

    }
    #endregion
}
