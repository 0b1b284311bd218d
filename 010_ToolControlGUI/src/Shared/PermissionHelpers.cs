using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Checks of lists of required permissions against a permissions array indexed by Permissions.
    /// </summary>
    public static class PermissionHelpers
    {
        /// <summary>
        /// True when every required permission is granted; a permission beyond the array is not.
        /// </summary>
        public static bool CheckPermissions(List<Permissions> requiredPermissions, IReadOnlyList<bool> permissions)
        {
            return permissions != null
                && requiredPermissions.All(p => (int)p < permissions.Count && permissions[(int)p]);
        }

        /// <summary>
        /// The condition shown when a required permission is missing; it names them all.
        /// </summary>
        public static ConditionInfo GetInvalidPermissionsConditionInfo(List<Permissions> requiredPermissions, ConditionLocations location)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(Permissions));
            string names = string.Join(", ", (requiredPermissions ?? new List<Permissions>()).Select(p => converter.ConvertToString(p)));
            return new ConditionInfo(ConditionCodes.InvalidPermissions, location, names);
        }

        /// <summary>
        /// The given permissions plus the one needed to edit several objects at once.
        /// </summary>
        public static List<Permissions> GetMultiObjectEditPermissions(this List<Permissions> permissions)
        {
            return permissions.Union(new[] { Permissions.MultiObjectEdit }).ToList();
        }
    }
}
