/*
 * Generic helpers that read every declared value of an enum through Enum.GetValues and then filter
 * or act on them. They can drop members marked Obsolete, skip an exclusion list, or keep the
 * values a predicate accepts. Nothing is cached, so each call reflects over the type again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlSystem.Enums
{
    public static class EnumHelpers
    {
        public static Array GetNonObsoleteValues(Type enumType)
        {
            List<object> returnedValue = new List<object>();
            foreach (Enum val in Enum.GetValues(enumType))
            {
                // The Obsolete attribute sits on the member's field, so the value's name is used
                // to look that field up by reflection, and inherited attributes are not searched.
                if (enumType.GetField(val.ToString()).IsDefined(typeof(ObsoleteAttribute), false) == false)
                {
                    returnedValue.Add(val);
                }
            }
            // The result is an object array holding boxed enum values, not an array typed as the
            // enum.
            return returnedValue.ToArray();
        }

        public static void DoForAll<T>(Action<T> theAction, List<T> excludedValues = null)
            where T : Enum
        {
            foreach (T enumValue in Enum.GetValues(typeof(T)))
            {
                // A null list excludes nothing, because comparing the null from ?. with true
                // counts as not excluded.
                if (excludedValues?.Contains(enumValue) != true)
                {
                    theAction(enumValue);
                }
            }
        }

        public static List<T> GetList<T>()
            where T : Enum
        {
            return Enum.GetValues(typeof(T)).Cast<T>().ToList();
        }

        public static List<T> ValuesWhereTrue<T>(this Func<T, bool> isTrue)
            where T : Enum
        {
            // Values come back in the order Enum.GetValues returns them, with no de-duplication.
            return Enum.GetValues(typeof(T))
                .Cast<T>()
                .Where(ts => isTrue(ts))
                .ToList();
        }
    }
}
