/*
 * Data-contract record of a condition code, the location where it arose, and optional details. It
 * has two text forms: DevInfo, which ToString also returns, gives the full text with numeric codes
 * and details. ShortDisplay gives a compact "(code-location) name" form. A parameterless
 * constructor lets properties be set one by one.
 */
using System.Runtime.Serialization;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlSystem
{
    [DataContract]
    public class ConditionInfo
    {
        [DataMember]
        public ConditionCodes Condition { get; set; }

        [DataMember]
        public ConditionLocations Location { get; set; }

        [DataMember]
        public string Details { get; set; }

        public string DevInfo()
        {
            // Success is reported without the error prefix, numbers or details, as "<condition
            // name> @ <location name>".
            if (Condition == ConditionCodes.Success)
            {
                return string.Format("{0} @ {1}", Condition, Location);
            }
            else
            {
                // Example: hypothetical codes 12 and 3 give "<localized Error> 12-3: <condition> @
                // <location>". When Details is non-null, it is appended after a newline.
                return string.Format("{0} {1}-{2}: {3} @ {4}{5}", GUIStrings.Error, (int)Condition, (int)Location, Condition, Location, Details != null ? "\n" + Details : "");
            }
        }

        public string ShortDisplay
        {
            get
            {
                // Example: with the same codes 12 and 3, this gives "(12-3) <condition>". Details
                // and location names are left out.
                return string.Format("({0}-{1}) {2}", (int)Condition, (int)Location, Condition);
            }
        }

        public ConditionInfo(
            ConditionCodes condition,
            ConditionLocations location,
            string details = null
            )
        {
            Condition = condition;
            Location = location;
            Details = details;
        }

        public ConditionInfo() { }

        /// <summary>
        /// The active work area does not allow the operation (its system mode conditions are not met).
        /// </summary>
        public static ConditionInfo WorkAreaConditionsNotMet => new ConditionInfo(ConditionCodes.WorkAreaConditionsNotMet, ConditionLocations.WorkAreaConditionsCheck);

        public override string ToString()
        {
            return DevInfo();
        }
    }
}
