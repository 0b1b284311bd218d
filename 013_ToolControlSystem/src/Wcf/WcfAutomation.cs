/*
 * Transfers one automation: its trigger log action, plus its condition tree and action list, which
 * travel as JSON strings. Objects built from parts serialize both parts at once and cache the
 * originals. Objects built from strings or by deserialization parse lazily through the
 * AutomationConditional and AutomationAction properties. An automation whose action text is null
 * reports Delete as true, which is what the id-only constructor produces.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfAutomation : ILoggable
    {
        //For Serialization
        protected WcfAutomation()
        {
        }

        public WcfAutomation(int id, string name, LogActions triggerAction, string conditionalSerialized, string actionSerialized)
        {
            this.Id = id;
            this.Name = name;
            this.TriggerAction = triggerAction;
            this.ConditionalSerialized = conditionalSerialized;
            this.ActionSerialized = actionSerialized;
        }

        /// <summary>
        /// Builds a deletion entry for the given id: ActionSerialized stays null, so Delete reports
        /// true.
        /// </summary>
        public WcfAutomation(int id)
        {
            this.Id = id;
            this.Name = null;
            this.TriggerAction = LogActions.LogError;
            this.ConditionalSerialized = null;
            this.ActionSerialized = null;
        }

        /// <summary>
        /// Serializes both parts immediately and keeps the originals in the cache fields, so the
        /// getters return these same instances instead of parsing the strings; the id defaults to
        /// -1.
        /// </summary>
        public WcfAutomation(string name, LogActions triggerAction, AutomationConditional automationConditional, AutomationAction automationAction, int id = -1)
        {
            this.Id = id;
            this.Name = name;
            this.TriggerAction = triggerAction;
            this.mAutomationConditional = automationConditional;
            this.ConditionalSerialized = JsonConvert.SerializeObject(automationConditional);
            this.mAutomationAction = automationAction;
            this.ActionSerialized = JsonConvert.SerializeObject(automationAction);
        }

        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public LogActions TriggerAction { get; set; }

        [DataMember]
        [ExcludeFromStringCleanup]
        public string ConditionalSerialized { get; set; }

        [DataMember]
        [ExcludeFromStringCleanup]
        public string ActionSerialized { get; set; }

        /// <summary> Used when an automation is deleted </summary>
        [ExcludeFromUpdateTest]
        [ExcludeFromMatchTest]
        public bool Delete
        {
            // Deletion is derived from a null ActionSerialized; no flag is stored, and this
            // property is not a DataMember.
            get { return this.ActionSerialized == null; }
        }

        [ExcludeFromUpdateTest]
        [ExcludeFromMatchTest]
        public AutomationConditional AutomationConditional
        {
            get
            {
                // Parses on first read and caches the result; a null ConditionalSerialized gives
                // null. The cached object is kept even if ConditionalSerialized is reassigned
                // later.
                if (this.mAutomationConditional == null && this.ConditionalSerialized != null)
                {
                    this.mAutomationConditional = DeserializeAutomationConditional(this.ConditionalSerialized);
                }

                return this.mAutomationConditional;
            }
        }

        public static AutomationConditional DeserializeAutomationConditional(string serialized)
        {
            return JsonConvert.DeserializeObject<AutomationConditional>(serialized);
        }

        [ExcludeFromUpdateTest]
        [ExcludeFromMatchTest]
        public AutomationAction AutomationAction
        {
            get
            {
                // Same lazy parse and cache as AutomationConditional, keyed on ActionSerialized.
                if (this.mAutomationAction == null && this.ActionSerialized != null)
                {
                    this.mAutomationAction = DeserializeAutomationAction(this.ActionSerialized);
                }

                return this.mAutomationAction;
            }
        }

        public static AutomationAction DeserializeAutomationAction(string serialized)
        {
            return JsonConvert.DeserializeObject<AutomationAction>(serialized);
        }

        /// <summary>
        /// These caches belong to neither serialized form; a received object starts with them null,
        /// and the getters rebuild them from the strings.
        /// </summary>
        [NonSerialized]
        private AutomationConditional mAutomationConditional;

        [NonSerialized]
        private AutomationAction mAutomationAction;

        /// <summary>
        /// Logs the raw JSON strings rather than the parsed objects, so logging never triggers
        /// deserialization.
        /// </summary>
        public string LogInfo()
        {
            var sb = new StringBuilder();
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"Name = {this.Name}; ");
            sb.Append($"{nameof(TriggerAction)} = {TriggerAction}; ");
            sb.Append($"ConditionalSerialized = {ConditionalSerialized}; ");
            sb.Append($"ActionSerialized = {ActionSerialized}; ");

            return sb.ToString();
        }
    }
}
