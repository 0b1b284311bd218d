/*
 * Certification editor for master tools. The base certification relationship editor does the add,
 * edit, remove, restore and delete work. This class only supplies the tool modify permission it
 * requires, the condition locations used to report errors from each command, and the lookup of a
 * master tool's certification relations.
 */
using System.Collections.Generic;
using System.Data.Common;
using Database.Getters;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlGUI.Employees.Certifications;

namespace ToolControlGUI.MasterTools
{
    /// <summary>
    /// ViewModel for editing the certifications related to master tools.
    /// </summary>
    public class MasterToolsCertificationsVM : AbstractCertificationRelationshipEditorVM
    {
        public MasterToolsCertificationsVM(IDisplayManagerInfo info)
            : base(info)
        {
        }

        protected override Permissions RequiredPermission
        {
            get { return Permissions.ToolModify; }
        }
        protected override ConditionLocations AddCertificationCommandLocation
        {
            get { return ConditionLocations.MasterToolsCertificationsVM_AddCertification_ActionErr; }
        }
        protected override ConditionLocations EditCertificationCommandLocation
        {
            get { return ConditionLocations.MasterToolsCertificationsVM_EditCertification_ActionErr; }
        }
        protected override ConditionLocations RemoveCertificationCommandLocation
        {
            get { return ConditionLocations.MasterToolsCertificationsVM_RemoveCertification_ActionErr; }
        }
        protected override ConditionLocations RestoreCertificationCommandLocation
        {
            get { return ConditionLocations.MasterToolsCertificationsVM_RestoreCertification_ActionErr; }
        }
        protected override ConditionLocations DeleteCertificationLocation
        {
            get { return ConditionLocations.MasterToolsCertificationsVM_Delete_ActionErr; }
        }

        /// <summary>
        /// selectedId is used as a master tool id; each call builds a new getter on the given
        /// connection, so the relations reflect what that connection reads at the time.
        /// </summary>
        protected override List<WcfIdRelation> RelationshipsGetter(DbConnection dbConnection, int selectedId)
        {
            return new MasterTools_CertificationsGetter(dbConnection).FilterByMasterToolId(selectedId);
        }

    }
}
