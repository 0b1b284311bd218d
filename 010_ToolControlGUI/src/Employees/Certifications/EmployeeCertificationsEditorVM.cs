/*
 * Shows and edits the certifications held by one employee, reusing the shared certification
 * relationship editor. The class supplies three things to that base: the employee-edit permission,
 * the condition locations of the employee editor's certification buttons, and a loader that reads
 * the employee-certification relations of the selected employee.
 */
using Database.Getters;
using GuiShared;
using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Certifications
{
    public class EmployeeCertificationsEditorVM : AbstractCertificationRelationshipEditorVM
    {
        public EmployeeCertificationsEditorVM(IDisplayManagerInfo info) : base(info)
        {
        }

        /// <summary>
        /// Editing an employee's certifications is gated by the employee-edit permission, not by
        /// the certification-edit permission.
        /// </summary>
        protected override Permissions RequiredPermission => Permissions.EDIT_EMPLOYEE;

        protected override ConditionLocations AddCertificationCommandLocation => ConditionLocations.EMPLOYEE_EDITOR_ADD_CERTIFICATION_BUTTON;

        protected override ConditionLocations EditCertificationCommandLocation => ConditionLocations.EMPLOYEE_EDITOR_EDIT_CERTIFICATION_BUTTON;

        protected override ConditionLocations RemoveCertificationCommandLocation => ConditionLocations.EMPLOYEE_EDITOR_REMOVE_CERTIFICATION_BUTTON;

        protected override ConditionLocations DeleteCertificationLocation => ConditionLocations.EMPLOYEE_EDITOR_DELETE_CERTIFICATION_BUTTON;

        protected override ConditionLocations RestoreCertificationCommandLocation => ConditionLocations.EMPLOYEE_EDITOR_RESTORE_CERTIFICATION_BUTTON;

        protected override List<WcfIdRelation> RelationshipsGetter(System.Data.Common.DbConnection dbConnection, int selectedId)
        {
            // Here selectedId is an employee id, and each returned relation links that employee to
            // a certification.
            return new EmployeeCertificationsGetter(dbConnection, null, null)
                .FilterByEmployeeId(selectedId);
        }
    }
}
