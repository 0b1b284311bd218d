/*
 * Models an automation's condition as a tree: leaf nodes hold a condition type with integer
 * values, and ConditionalAND or ConditionalOR nodes combine their children. Leaf truth values are
 * assigned from outside, and IsTrue combines them upward with three-valued logic, where null means
 * not yet known. The tree can be flattened into a list to visit every node, or rendered as a
 * nested text expression for logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Newtonsoft.Json;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary> 
    /// This object is passed to the client as part of the settings for an automation.
    /// The conditionals can be stacked up to create complex logEntry requests.
    /// </summary>
    public class AutomationConditional : ILoggable
    {
        private AutomationConditional()
        {
        }

        public AutomationConditional(AutomationConditionalType conditionalType, List<int> valuesInt = null)
        {
            this.ConditionalType = conditionalType;
            this.ValuesInt = valuesInt;
        }

        public AutomationConditional(AutomationConditionalType conditionalType, int valueInt)
        {
            this.ConditionalType = conditionalType;
            this.ValuesInt = new List<int>() { valueInt };
        }

        public AutomationConditional(AutomationConditionalType conditionalType, List<AutomationConditional> conditionals)
        {
            this.ConditionalType = conditionalType;
            this.Conditionals = conditionals;
        }

        [JsonProperty("T")]
        public AutomationConditionalType ConditionalType { get; set; }

        [JsonProperty("V", NullValueHandling = NullValueHandling.Ignore)]
        public List<int> ValuesInt { get; set; }

        [JsonProperty("C", NullValueHandling = NullValueHandling.Ignore)]
        public List<AutomationConditional> Conditionals { get; set; }

        /// <summary>
        /// Cached result: assigned directly for leaves, or filled in by the IsTrue getter once an
        /// AND or OR node reaches a definite answer.
        /// </summary>
        private bool? mIsTrue;

        [JsonIgnore]
        public bool? IsTrue
        {
            get
            {
                // A stored value is returned without rechecking the children, so later changes to
                // child values do not reach a node that has already cached its result.
                if (mIsTrue.HasValue)
                    return mIsTrue.Value;

                switch (this.ConditionalType)
                {
                    // OR is true once any child is true, and false only when every child is false;
                    // otherwise it stays null and is recomputed on the next read. Children [false,
                    // null] give null, [false, true] give true, and an empty list gives false.
                    case AutomationConditionalType.ConditionalOR:
                        if (this.Conditionals.Any(c => c.IsTrue == true))
                            mIsTrue = true;
                        else if (this.Conditionals.All(c => c.IsTrue == false))
                            mIsTrue = false;
                        break;

                    // AND mirrors OR: any false child makes it false, all true children make it
                    // true, and anything else stays null. Children [true, null] give null, and an
                    // empty list gives true.
                    case AutomationConditionalType.ConditionalAND:
                        if (this.Conditionals.Any(c => c.IsTrue == false))
                            mIsTrue = false;
                        else if (this.Conditionals.All(c => c.IsTrue == true))
                            mIsTrue = true;
                        break;
                }

                // Leaf types fall through the switch, so they report only what was assigned
                // through the setter.
                return mIsTrue;
            }
            set { mIsTrue = value; }
        }

        /// <summary>
        /// Returns this node followed by all its descendants in depth-first pre-order; for AND(A,
        /// OR(B, C)) the list is AND, A, OR, B, C.
        /// </summary>
        public List<AutomationConditional> GetFlattenedListOfConditionals()
        {
            List<AutomationConditional> flattenedList = new List<AutomationConditional>() { this };
            if (this.Conditionals != null)
            {
                flattenedList.AddRange(this.Conditionals.SelectMany(c => c.GetFlattenedListOfConditionals()));
            }

            return flattenedList;
        }

        /// <summary>
        /// Renders the tree recursively and wraps each child in parentheses; an AND of leaf X with
        /// values 1 and 2 and leaf Y with none gives "(X = [1,2]) AND (Y = [NULL])". Any exception
        /// is logged and replaced by the node type followed by " - ERROR".
        /// </summary>
        public string LogInfo()
        {
            try
            {
                switch (this.ConditionalType)
                {
                    case AutomationConditionalType.ConditionalAND:
                        return string.Join(" AND ", this.Conditionals.Select(c => $"({c.LogInfo()})"));

                    case AutomationConditionalType.ConditionalOR:
                        return string.Join(" OR ", this.Conditionals.Select(c => $"({c.LogInfo()})"));

                    default:
                        if (this.ValuesInt != null)
                            return $"{this.ConditionalType} = [{string.Join(",", this.ValuesInt)}]";
                        else
                            return $"{this.ConditionalType} = [NULL]";
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                return $"{this.ConditionalType} - ERROR";
            }
        }
    }
}
