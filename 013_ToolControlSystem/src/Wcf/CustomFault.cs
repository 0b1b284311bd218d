/*
 * Carries error details in a serializable data-contract object: a condition, an optional message
 * and an optional array of validation errors. GetConditionForLog flattens these into one
 * multi-line text for logging.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [DataContract]
    public class CustomFault
    {
        /// <summary>
        /// Message is not set here and stays null until assigned.
        /// </summary>
        public CustomFault(ConditionInfo condition, ValidationError[] validationErrors = null)
        {
            Condition = condition;
            ValidationErrors = validationErrors;
        }
        public CustomFault()
        {
        }
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public ConditionInfo Condition { get; set; }
        [DataMember]
        public ValidationError[] ValidationErrors { get; set; }
        /// <summary>
        /// Collects Condition.DevInfo(), Message and each validation error's LogInfo() in that
        /// order. It drops null or whitespace entries, so an unset Message leaves no blank line,
        /// and joins the rest with "\n".
        /// </summary>
        public string GetConditionForLog()
        {
            List<string> text = new List<string>();
            text.Add(Condition.DevInfo());
            text.Add(Message);
            if (ValidationErrors != null)
            {
                text.AddRange(from e in ValidationErrors
                              select e.LogInfo());
            }
            return string.Join("\n", from e in text
                                     where !string.IsNullOrWhiteSpace(e)
                                     select e);
        }
    }
}
