/*
 * Binds the shared customization-relation getter to the LocationDefaultCustomizations table with
 * alias ldc, passing "LocationId" to the base constructor. WcfCustomizationGetter and
 * WcfCustomizationUpdateGetter use it to link customizations to locations.
 */
using System.Data.Common;

namespace Database.Getters
{
    public class WcfCustomizationRelation_Location_Getter : AbstractWcfCustomizationRelationGetter
    {
        public override string Table { get; } = "LocationDefaultCustomizations";
        protected override string LocalAlias { get; } = "ldc";

        public WcfCustomizationRelation_Location_Getter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) :
                base(dbConnection, "LocationId", inheritedAlias, leftJoinToParent) { }
    }
}
