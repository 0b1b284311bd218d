/*
 * Gives each ConditionViewTypes value a one-letter key so that conditions can be ordered by
 * comparing keys. The key table is built once, sorted by the descending numeric value of each enum
 * member. SortCode walks that table and returns the key of the first entry whose flags are all set
 * in the given value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;

namespace ToolControlSystem.Enums
{
    public static class ConditionViewTypesExtensions
    {
        /// <summary>
        /// Can be used to sort the collection of the ConditionViewTypes (see usages)
        /// </summary>
        private static readonly List<(ConditionViewTypes, string)> mSortCodeList = new List<(ConditionViewTypes, string)>
        {
            (ConditionViewTypes.IndicatorAlert, "a"),
            (ConditionViewTypes.IndicatorMaintenanceAlert, "b"),
            (ConditionViewTypes.InTransit, "c"),
            (ConditionViewTypes.WaitingForEmployee, "d"),
            (ConditionViewTypes.WaitingForCourier, "e"),
            (ConditionViewTypes.KitNeedsInstance, "f"),
            (ConditionViewTypes.KitBelowMinQuantity, "g"),
            (ConditionViewTypes.IndicatorMaintenanceWarned, "h"),
            (ConditionViewTypes.IndicatorIssued, "i"),
            (ConditionViewTypes.IndicatorIssuedConsumable, "j"),
            (ConditionViewTypes.KitOrphan, "k"),
            (ConditionViewTypes.IndicatorMgdOut_Maint, "x"),
            (ConditionViewTypes.IndicatorMgdOut, "y"),
            (ConditionViewTypes.NoCondition, "z")
        }
        .OrderByDescending(x => (int)x.Item1)
        .ToList();

        /// <summary>
        /// Because of the descending order, a value holding several flags gets the key of the
        /// contained flag with the largest numeric value, not the key with the earliest letter.
        /// </summary>
        public static string SortCode(this ConditionViewTypes type)
        {
            var sortingCode = mSortCodeList
                .FirstOrDefault(x => type.HasFlag(x.Item1))
                .Item2;

            // When nothing matches, FirstOrDefault on the tuple list yields a default tuple whose
            // string is null, and that is how a miss is detected.
            if (sortingCode == null)
            {
                Log.Write(Log.Type.Error, $"Unexpected type = {type}");
                // An unmatched value is logged and gets "0", which sorts before every letter key.
                return "0";
            }
            else
            {
                return sortingCode;
            }
        }
    }
}
