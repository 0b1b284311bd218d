using System.Collections.Generic;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace Database.DisplayClasses
{
    /// <summary>
    /// A dashboard item that names one object and offers a jump link to it for each of its target
    /// types; target types without an object type of their own (charts, tabs) add no link.
    /// </summary>
    public abstract class HotLinkListProviderBase : IHotLinkListProvider
    {
        protected HotLinkListProviderBase(HotLinkTargetTypes type, int objectId, string name, int homeLocationId)
            : this(new List<HotLinkTargetTypes> { type }, objectId, name, homeLocationId)
        {
        }

        protected HotLinkListProviderBase(List<HotLinkTargetTypes> types, int objectId, string name, int homeLocationId)
        {
            Types = types;
            ObjectId = objectId;
            ObjectName = name;
            HomeLocationId = homeLocationId;
        }

        public List<HotLinkTargetTypes> Types { get; }
        public int ObjectId { get; }
        public string ObjectName { get; }
        public int HomeLocationId { get; }

        public virtual List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            var options = new List<HotLinkOption>();
            foreach (var type in Types)
            {
                switch (type)
                {
                    case HotLinkTargetTypes.EmployeesTab:
                        options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Employee, ObjectId, HomeLocationId));
                        break;
                    case HotLinkTargetTypes.GroupsTab:
                        options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Group, ObjectId, HomeLocationId));
                        break;
                    case HotLinkTargetTypes.LocationsTab:
                        options.Add(new LocationHotLinkOption(HotLinkMenuGroupTypes.JumpLink, ObjectId, HomeLocationId));
                        break;
                    case HotLinkTargetTypes.ToolsTab:
                        options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool, ObjectId, HomeLocationId));
                        break;
                }
            }
            return options;
        }
    }
}
