/*
 * One bar of a chart: an item with hot-link targets kept by the base class, its raw value and its
 * share of the chart's maximum.
 */
using System.Collections.Generic;
using ToolControlSystem.Enums;

namespace Database.DisplayClasses
{
    public class BarChartEntry : HotLinkListProviderBase
    {
        #region Constructors

        /// <summary>
        /// Wraps the single target type, LocationsTab by default, in a one-element list.
        /// </summary>
        public BarChartEntry(int itemId, string itemName, int itemHomeLocId, int value, int maxValue, HotLinkTargetTypes type = HotLinkTargetTypes.LocationsTab) :
            this(itemId, itemName, itemHomeLocId, value, maxValue, new List<HotLinkTargetTypes> {type})
        { }

        public BarChartEntry(int itemId, string itemName, int itemHomeLocId, int value, int maxValue, List<HotLinkTargetTypes> types)
            : base(types, itemId, itemName, itemHomeLocId)
        {
            Value = value;
            // A zero maximum gives 0 instead of dividing by zero. Otherwise value 3 with max 12
            // gives 0.25, and a value above max gives more than 1.
            if (maxValue != 0)
            {
                Percentage = value / (double)maxValue;
                return;
            }
            Percentage = 0;
        }

        #endregion

        #region Properties

        public int Value { get; }
        public double Percentage { get; }
        #endregion
    }
}
