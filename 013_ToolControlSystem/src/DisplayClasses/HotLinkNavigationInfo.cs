/*
 * Holds an immutable hot-link navigation target made of an id, a target type and a display name.
 * The dashboard subclass fixes the type to DashboardTab and adds an EditingForCurrentEmployee
 * flag.
 */
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.DisplayClasses
{
    public class HotLinkNavigationInfo : ILoggable, IScreenObject, I_IdObject
    {
        public HotLinkNavigationInfo(int id, HotLinkTargetTypes type, string itemName)
        {
            Id = id;
            Type = type;
            DisplayName = itemName;
        }
        
        public int Id { get; }

        public HotLinkTargetTypes Type { get; }
        
        public string DisplayName { get; }

        public virtual string LogInfo()
        {
            // Logs only the type and the id and leaves DisplayName out, giving for example "Type:
            // X Id: 7".
            return $"{nameof(Type)}: {Type} {nameof(Id)}: {Id}";
        }
    }

    public class DashboardHotLinkNavigationInfo : HotLinkNavigationInfo
    {
        public DashboardHotLinkNavigationInfo(int id, string itemName, bool editingForCurrentEmployee) : base(id, HotLinkTargetTypes.DashboardTab, itemName)
        {
            EditingForCurrentEmployee = editingForCurrentEmployee;
        }

        public bool EditingForCurrentEmployee { get; }
    }
}
