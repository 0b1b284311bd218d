/*
 * Edits the child tools of a kit master tool on top of the shared parent-child editor. The section
 * is shown only when the selected master tool exists and issues as a kit, and its rows come from
 * links filtered by parent id. Committed template tools join the item list and mark it changed.
 * GetUpdate turns the list and the kit's two settings into a KitParentData, and each refresh reads
 * those settings back from the master tool record.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using Common;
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
    public class ParentEditorVM : AbstractParentChildEditorVM
    {
        public ParentEditorVM(IDisplayManagerInfo info)
            : base(info, true)
        {
        }

        protected override bool GetShow(DbConnection dbConnection, int id)
        {
            WcfMasterTool masterTool = new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache).GetByPrimaryKey(id);

            if (masterTool == null)
            {
                return false;
            }

            return masterTool.IssueBehavior == IssueBehavior.Kit;
        }

        protected override IEnumerable<MasterKitToolDisplay> GetMasterKitToolDisplay(DbConnection dbConnection, int id)
        {
            return new WcfMasterToolParentChildGetter(dbConnection).FilterByParentId(id).Select(ti => new MasterKitToolDisplay(ti, dbConnection, true, mInfo.UserDefinedFieldCache));
        }

        public KitParentData GetUpdate()
        {

            // An unchanged editor returns null; otherwise each row becomes one parent-child link
            // from mSelectedId to its tool, carrying that row's location generics id and its
            // minimum and reload quantities.
            if (IsChanged)
            {
                List<WcfMasterToolParentChild> kitTools = new List<WcfMasterToolParentChild>();

                foreach (MasterKitToolDisplay toolDisplay in mItems)
                {
                    kitTools.Add( new WcfMasterToolParentChild(mSelectedId, toolDisplay.MasterTool.Id, toolDisplay.KitTool.LocationGenericsId,
                                               toolDisplay.KitTool.MinQuantity, toolDisplay.KitTool.ReloadQuantity));
                }

                return new KitParentData() {ChildList = kitTools.ToArray(), RecordChildEvents = RecordChildEvents, StatusOnTemplateMismatch = StatusOnTemplateMismatch};
            }

            return null;
        }

        protected override void CommitTemplateToolEdits(MasterKitToolDisplay kitTemplateToolDisplay)
        {
            // This check runs before the add, so only the first tool put into an empty kit turns
            // StatusOnTemplateMismatch on: committing tool A to an empty list sets it, and
            // committing B afterwards leaves it unchanged.
            if (mItems.Count() == 0 )
            {
                StatusOnTemplateMismatch = true;
            }

            // Committing a row that is already in the list keeps it in place instead of adding a
            // duplicate.
            if (!mItems.Contains(kitTemplateToolDisplay))
            {
                mItems.Add(kitTemplateToolDisplay);
            }

            SelectedItem = kitTemplateToolDisplay;

            IsChanged = true;
        }

        protected override void RefreshDisplaySpecialHandling(DbConnection dbConnection)
        {
            //get this kits settings
            var masterTool = new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache).GetByPrimaryKey(mSelectedId);

            // Writes the backing fields and then raises both notifications explicitly so bound
            // controls show the stored values.
            mRecordChildEvents = masterTool.RecordChildEvents;
            mStatusOnTemplateMismatch = masterTool.StatusOnTemplateMismatch;
            OnPropertyChanged(nameof(RecordChildEvents));
            OnPropertyChanged(nameof(StatusOnTemplateMismatch));
        }
    }
}
