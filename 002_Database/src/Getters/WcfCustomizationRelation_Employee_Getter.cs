/*
 * Binds the shared customization-relation getter to the EmployeeDefaultCustomizations table with
 * alias edc, passing "EmployeeId" to the base constructor. WcfCustomizationGetter and
 * WcfCustomizationUpdateGetter use it to link customizations to employees.
 */
using System.Data.Common;

namespace Database.Getters
{
    public class WcfCustomizationRelation_Employee_Getter : AbstractWcfCustomizationRelationGetter
    {
        public override string Table { get; } = "EmployeeDefaultCustomizations";
        protected override string LocalAlias { get; } = "edc";

        public WcfCustomizationRelation_Employee_Getter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) :
                base(dbConnection, "EmployeeId", inheritedAlias, leftJoinToParent) { }
    }
}
