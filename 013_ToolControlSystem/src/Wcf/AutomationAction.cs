/*
 * Describes what an automation does when it is triggered, as a list of items that each pair an
 * action type with optional integer values and strings. JSON uses one-letter keys and leaves out
 * null lists, so the serialized text stays short.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Represents the action this automation should use when it's triggered
    /// </summary>
    public class AutomationAction : ILoggable
    {
        private AutomationAction()
        {
        }

        public AutomationAction(List<ActionItem> actionList)
        {
            this.ActionList = actionList;
        }

        /// <summary>
        /// Shortcut for a single action; a null valueInt gives a null ValuesInt rather than an
        /// empty list, so the V key is omitted from the JSON.
        /// </summary>
        public AutomationAction(AutomationActionType actionType, int? valueInt = null)
        {
            var tempValueIntList = valueInt != null ? new List<int>() { valueInt.Value } : null;

            this.ActionList = new List<ActionItem>() { new ActionItem() { ActionType = actionType, ValuesInt = tempValueIntList } };
        }

        [JsonProperty("A", NullValueHandling = NullValueHandling.Ignore)]
        public List<ActionItem> ActionList { get; set; }

        public class ActionItem
        {
            [JsonProperty("T")]
            public AutomationActionType ActionType { get; set; }

            [JsonProperty("V", NullValueHandling = NullValueHandling.Ignore)]
            public List<int> ValuesInt { get; set; }

            [JsonProperty("A", NullValueHandling = NullValueHandling.Ignore)]
            public List<string> AdditionalInfo { get; set; }
        }

        public string LogInfo()
        {
            // Writes one line per action, for example "X = [3,5]", or "X = [NULL]" when no values
            // are set; AdditionalInfo is not logged.
            return string.Join(System.Environment.NewLine, ActionList.Select(a => a.ValuesInt == null ? $"{a.ActionType} = [NULL]" : $"{a.ActionType} = [{string.Join(",", a.ValuesInt)}]"));
        }
    }
}
