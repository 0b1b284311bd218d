/*
 * Helpers that walk the single-bit LocationGenericTypes flags, skipping Deactivated (0) and the
 * combined All value, and subtract one flag set from another.
 */
using System;

namespace ToolControlSystem.Enums
{
    public static class LocationGenericTypesHelper
    {
        /// <summary>
        /// Calls flagAction once for each single flag set in theType. For example, All gives
        /// LocationTemplate, then ToolParentChild, and Deactivated gives no calls.
        /// </summary>
        public static void DoForAllActiveTypes(this LocationGenericTypes theType, Action<LocationGenericTypes> flagAction)
        {
            foreach (LocationGenericTypes eachType in Enum.GetValues(typeof(LocationGenericTypes)))
            {
                // Zero is skipped because HasFlag(0) is always true. All is skipped so callers
                // only ever see single bits.
                if ((eachType != LocationGenericTypes.All) &&
                    (eachType != 0) &&
                    theType.HasFlag(eachType))
                {
                    flagAction(eachType);
                }
            }
        }

        /// <summary>
        /// Bitwise set difference. For example, All &amp; ~LocationTemplate = 3 &amp; ~1 = 2, which
        /// is ToolParentChild.
        /// </summary>
        public static LocationGenericTypes TypesNotIn(this LocationGenericTypes theTypes, LocationGenericTypes otherTypes)
        {
            return theTypes & ~otherTypes;
        }

        /// <summary>
        /// Visits every single flag, whatever is set, in the same order as DoForAllActiveTypes.
        /// </summary>
        public static void IterateAllFlags(Action<LocationGenericTypes> action)
        {
            foreach (LocationGenericTypes eachType in Enum.GetValues(typeof(LocationGenericTypes)))
            {
                if ((eachType != LocationGenericTypes.All) &&
                    (eachType != 0))
                {
                    action(eachType);
                }
            }
        }
    }
}
