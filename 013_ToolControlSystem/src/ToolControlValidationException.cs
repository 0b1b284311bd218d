using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Enums;

namespace ToolControlSystem
{
    /// <summary>
    /// Thrown when an update is refused by its validator; holds every validation error found.
    /// </summary>
    [Serializable]
    public class ToolControlValidationException : ToolControlException
    {
        public List<ValidationError> ValidationErrors { get; }

        public ToolControlValidationException(ConditionLocations location, List<ValidationError> validationErrors)
            : base(new ConditionInfo(ConditionCodes.ValidationFailure, location,
                string.Join(Environment.NewLine, (validationErrors ?? new List<ValidationError>()).Select(e => e.LogInfo()))))
        {
            ValidationErrors = validationErrors ?? new List<ValidationError>();
        }
    }
}
