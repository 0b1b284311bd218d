/*
 * Wraps a location tree node for the work-location selector list, adding a favorite flag and a
 * descendant count used only for the text shown.
 */
using System;
using System.Data.Common;
using Common;
using Database;
using Database.Getters;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Locations.WorkLocations
{
    public class WorkLocationSelectorLocation : IScreenObject, I_IdObject
    {
        /// <summary>
        /// Example: a non-favorite, non-work-location node named Bay with a count of 3 shows "Bay",
        /// a newline and "(3)"; an enabled favorite work location shows a star, its name, and a
        /// check mark below.
        /// </summary>
        public string DisplayName => (IsFavorite ? "★ " : string.Empty) + (LocationTD.LocationType == LocationTypes.WorkLocation ? LocationTD.DisplayName + Environment.NewLine + (LocationTD.Enabled ? "✓" : "X") : $"{LocationTD.DisplayName}{Environment.NewLine}({mWorkLocationDescendantCount})");

        /// <summary>
        /// Only enabled work locations are highlighted; other node types never are.
        /// </summary>
        public bool HighlightMe => LocationTD.LocationType == LocationTypes.WorkLocation && LocationTD.Enabled;

        private readonly int mWorkLocationDescendantCount;

        public int Id => LocationTD.Id;

        public LocationTreeDisplay LocationTD { get; }

        public bool IsFavorite { get; }

        public WorkLocationSelectorLocation(LocationTreeDisplay locTree, bool isFavorite, int wlCount = 0)
        {
            LocationTD = locTree;
            IsFavorite = isFavorite;
            mWorkLocationDescendantCount = wlCount;
        }
    }
}
