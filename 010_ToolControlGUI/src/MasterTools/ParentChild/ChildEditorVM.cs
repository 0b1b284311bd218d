/*
 * Shows, read-only, the kits that contain a given master tool as a child. Its rows come from
 * parent-child links filtered by child id, each wrapped in a MasterKitToolDisplay. The section is
 * always shown, and kit contents can never be modified from here.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common;
using Database;
using Database.Getters;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlReports;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.ParentChild
{
    public class ChildEditorVM : AbstractParentChildEditorVM
    {
        public ChildEditorVM(IDisplayManagerInfo info)
            : base(info, false)
        {
        }

        protected override bool CanModifyKit()
        {
            return false;
        }

        protected override bool GetShow(DbConnection dbConnection, int id)
        {
            return true;
        }

        protected override IEnumerable<MasterKitToolDisplay> GetMasterKitToolDisplay(DbConnection dbConnection, int id)
        {
            // Each link found for this child id becomes one display row, built on the same open
            // connection.
            return new WcfMasterToolParentChildGetter(dbConnection).FilterByChildId(id).Select(ti => new MasterKitToolDisplay(ti, dbConnection, false, mInfo.UserDefinedFieldCache));
        }
    }
}
