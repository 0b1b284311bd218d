/*
 * Carries a master tool's signature-constants string over the data contract, keyed by
 * MasterToolId, with an emptiness check and a log summary.
 */
using System;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable, System.Runtime.Serialization.DataContract]
    public class WcfMasterToolData : ILoggable
    {
        #region properties
        [ExcludeFromUpdateTest, System.Runtime.Serialization.DataMember]
        public int MasterToolId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string SignatureConstants { get; set; }
        #endregion properties

        /// <summary>
        /// Only SignatureConstants is checked, and both null and "" count as empty; MasterToolId
        /// does not affect the result.
        /// </summary>
        [ExcludeFromUpdateTest]
        public bool AllValuesEmpty
            => string.IsNullOrEmpty(this.SignatureConstants);

        #region ILoggable methods
        public string LogInfo()
        {
            StringBuilder info = new StringBuilder();
            info.Append(string.Format("{0} = {1}; ", nameof(MasterToolId), MasterToolId));
            // A null value is written as empty text after "= ".
            info.Append("SignatureConstants = " + SignatureConstants + "; ");
            return info.ToString();
        }
        #endregion ILoggable methods
    }
}
