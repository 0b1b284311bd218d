/*
 * Fills the certification editor's master-tool view with the master tools linked to the selected
 * certification id, cast to IScreenObject for the shared display base class.
 */
using System.Collections.Generic;
using System.Linq;
using GuiShared;
using Database.Getters;
using ToolControlSystem.Interfaces;
using System.Data.Common;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Employees.Certifications
{
    public class MasterToolRelationshipsVM : AbstractCertificationRelationshipsDisplayVM
    {
        public MasterToolRelationshipsVM(IDisplayManagerInfo info) : base(info)
        {
        }

        protected override List<IScreenObject> RelationshipsGetter(DbConnection dbConnection, int selectedId)
        {
            // selectedId is a certification id, not a tool id.
            return new WcfMasterToolGetter(dbConnection, null, null, null).FilterByCertificationId(selectedId)
                .Cast<IScreenObject>().ToList();
        }
    }
}
