/*
 * Describes a change to one tool category sent over WCF. An update carries the category name and
 * the master tool ids it should hold; a delete carries only the id. The two public constructors
 * choose between these cases by setting Delete, and LogInfo summarizes whichever parts are
 * present.
 */
using Common;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

using Log = Common.Log; // making my job easier.

namespace ToolControlSystem.Wcf
{
    #region Classes that represent records from the database
    [Serializable]
    [DataContract]
    public class WcfCategoryUpdate : ILoggable
    {
        //Empty constructor for serialization
        protected WcfCategoryUpdate() { }

        /// <summary>
        /// Update case: Delete is false and the given tool id list is stored as passed.
        /// </summary>
        public WcfCategoryUpdate(int categoryId, string categoryName, System.Collections.Generic.List<int> masterToolIds)
        {
            Category = new WcfCategory(categoryId, categoryName);
            Delete = false;
            MasterToolIds = masterToolIds;
        }

        public WcfCategoryUpdate(int categoryId)
        {
            // Delete case: the name is empty and MasterToolIds is null, so readers must check
            // Delete before using the list.
            Category = new WcfCategory(categoryId, string.Empty);
            Delete = true;
            MasterToolIds = null;
        }
      
        [DataMember]
        public WcfCategory Category { get; set; }
        [DataMember]
        public System.Collections.Generic.List<int> MasterToolIds { get; set; }
        [DataMember]
        public bool Delete { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            if (Category != null) sb.Append(Category.LogInfo());
            sb.Append($"{nameof(Delete)}: {Delete}; ");
            // Logs only how many ids there are, not the ids.
            if (MasterToolIds != null) sb.Append($"{nameof(MasterToolIds)} count {MasterToolIds.Count()}; ");

            return sb.ToString();
        }
    }
    #endregion
}
