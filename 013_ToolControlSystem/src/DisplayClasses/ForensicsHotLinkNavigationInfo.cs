/*
 * Builds a hot-link navigation target for a history-tab forensics entry, whose display name puts
 * the localized forensics type in front of the item name. One constructor takes any forensics
 * type. The other chains to it with the Tools type and also records a location, drawer and device
 * location type, which the first constructor leaves at their defaults. LogInfo adds these fields
 * to the base log text.
 */
using System.ComponentModel;
using System.Globalization;
using ToolControlSystem.Enums;

namespace ToolControlSystem.DisplayClasses
{
    public class ForensicsHotLinkNavigationInfo : HotLinkNavigationInfo
    {
        public ForensicsHotLinkNavigationInfo(int id, EventLogDataTypes forensicsType, string itemName) : base(id, HotLinkTargetTypes.HistoryTabForensics, GetDisplayName(forensicsType, itemName))
        {
            ForensicsType = forensicsType;
        }

        /// <summary>
        /// Static because it runs as a base-constructor argument, before the instance exists; e.g.
        /// converter text "Tools" and item "Wrench" give "(Tools) Wrench".
        /// </summary>
        private static string GetDisplayName(EventLogDataTypes forensicsType, string itemName)
        {
            string displayType = TypeDescriptor.GetConverter(typeof(EventLogDataTypes)).ConvertToString(null, CultureInfo.CurrentUICulture, forensicsType);
            return "(" + displayType + ") " + itemName;
        }

        // this constructor is for the tool's most recent event history item
        public ForensicsHotLinkNavigationInfo(int toolId, int locationId, int drawer, LocationTypes deviceLocationType, string itemName) : this(toolId, EventLogDataTypes.Tools, itemName)
        {
            LocationId = locationId;
            DeviceLocationType = deviceLocationType;
            Drawer = drawer;
        }

        public EventLogDataTypes ForensicsType { get; }
        public int LocationId { get; }
        public int Drawer { get; }
        public LocationTypes DeviceLocationType { get; }


        public override string LogInfo()
        {
            return $"{base.LogInfo()} {nameof(ForensicsType)}: {ForensicsType} {nameof(LocationId)}: {LocationId}" +
                $"  {nameof(Drawer)}: {Drawer} {nameof(DeviceLocationType)}: {DeviceLocationType}";
        }
    }
}
