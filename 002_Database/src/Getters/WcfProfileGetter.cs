/*
 * Reads security profiles from Profiles, including one boolean column per member of the
 * Permissions enum. The constructor builds the column names from the enum names, so the permission
 * columns follow the enum. Rows become WcfProfile objects whose Permissions array holds one entry
 * per enum value. The internal overload that takes an id lets a composite getter reuse this
 * mapping with an id it has already read.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;

namespace Database.Getters
{
    public class WcfProfileGetter : AbstractGetter<ToolControlSystem.Wcf.WcfProfile>
    {
        public override string Table { get; } = "Profiles";

        protected override string LocalAlias { get; } = "prf";

        protected override List<string> ColumnNames { get; }

        public WcfProfileGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
                                : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
            // The four fixed columns come first, then each permission name in enum order. Every
            // enum member therefore needs a matching column in Profiles.
            var permissionNames = Enum.GetNames(typeof(Permissions));
            ColumnNames = new List<string>
            {
                "ID",
                "Name",
                "ReplacementProfileId",
                "Protected",
            }.Concat(permissionNames).ToList();
        }

        public List<ToolControlSystem.Wcf.WcfProfile> FilterByActive()
        {
            // A profile counts as active when it has no replacement profile.
            string predicateText = $"{Alias}.ReplacementProfileId IS NULL";
            return Get(GetDbQuery(predicateText));
        }

        public override ToolControlSystem.Wcf.WcfProfile ExtractFromDataReader(DbDataReader dr)
        {
            return ExtractFromDataReader(dr, ReadNullableInt(dr, "ID"));
        }

        internal ToolControlSystem.Wcf.WcfProfile ExtractFromDataReader(DbDataReader dr, int? id)
        {
            if (id is null)
            {
                return null;
            }

            // Permissions are read in Enum.GetValues order, each from the column that carries its
            // enum name, so the array follows that order.
            var allPermissions = Enum.GetValues(typeof(Permissions));
            var permissions = new ToolControlSystem.Wcf.WcfPermission[allPermissions.Length];
            int index = 0;
            foreach (var permission in allPermissions)
            {
                permissions[index++] = new ToolControlSystem.Wcf.WcfPermission(
                    (Permissions)permission,
                    ReadBoolean(dr, Enum.GetName(typeof(Permissions), permission)));
            }

            // Column names use nameof on the WcfProfile properties, so the columns must match the
            // property names.
            return new ToolControlSystem.Wcf.WcfProfile
            {
                Id = id.Value,
                Name = ReadString(dr, nameof(ToolControlSystem.Wcf.WcfProfile.Name)),
                ReplacementProfileId = ReadNullableInt(dr, nameof(ToolControlSystem.Wcf.WcfProfile.ReplacementProfileId)),
                Protected = ReadBoolean(dr, nameof(ToolControlSystem.Wcf.WcfProfile.Protected)),
                Permissions = permissions,
            };
        }
    }
}
