using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// The issue rule of a tool category (one rule per category).
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfIssueRule : ILoggable
    {
        [DataMember] public int CategoryId { get; set; }
        [DataMember] public bool Delete { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string RuleSerialized { get; set; }

        public WcfIssueRule()
        {
        }

        public WcfIssueRule(int categoryId, string name = null, string ruleSerialized = null)
        {
            CategoryId = categoryId;
            Name = name;
            RuleSerialized = ruleSerialized;
        }

        /// <summary>
        /// The rule held in RuleSerialized (JSON); null when none is set.
        /// </summary>
        public IssueRuleDefinition Rule =>
            string.IsNullOrWhiteSpace(RuleSerialized) ? null : JsonConvert.DeserializeObject<IssueRuleDefinition>(RuleSerialized);

        [Serializable]
        public class IssueRuleDefinition
        {
            /// <summary>
            /// How many tools of the category one employee may hold.
            /// </summary>
            public int Limit { get; set; }
            public IssueRuleOptions Options { get; set; }
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(CategoryId)} = {CategoryId}; ");
            sb.Append($"{nameof(Delete)} = {Delete}; ");
            sb.Append($"{nameof(Name)} = {Name}; ");
            sb.Append($"{nameof(RuleSerialized)} = {RuleSerialized}; ");
            return sb.ToString();
        }
    }
}
