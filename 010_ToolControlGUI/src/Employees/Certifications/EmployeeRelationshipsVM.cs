/*
 * Supplies the employees to show as relationships for a selected certification, by filtering
 * employees on that certification id and exposing them as screen objects.
 */
using Database.Getters;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Employees.Certifications
{
    public class EmployeeRelationshipsVM : AbstractCertificationRelationshipsDisplayVM
    {
        public EmployeeRelationshipsVM(IDisplayManagerInfo info) : base(info)
        { }

        protected override List<IScreenObject> RelationshipsGetter(DbConnection dbConnection, int selectedId) =>
            new WcfEmployeeGetter(dbConnection).FilterByCertificationId(selectedId).Cast<IScreenObject>().ToList();
    }
}
