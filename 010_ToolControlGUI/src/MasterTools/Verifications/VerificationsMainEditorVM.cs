/*
 * Edits a verification through three child editors: info, ID card and assigned master tools. Each
 * one is registered with AddChildEditor. A save combines the verification from InfoEditor with the
 * master-tool IDs to issue and to return, plus the new image path. A delete sends empty ID arrays
 * and no image path, and restore throws. Every new item and every new selection uses the root
 * event-log location.
 */
using System;
using ToolControlGUI.AdminClient;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using GuiShared.GuiUpdaters;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.Verifications
{
    public class VerificationsMainEditorVM : AbstractMainEditorVM
    {
        public VerificationInfoEditorVM InfoEditor { get; }
        public VerificationMasterToolsAssignedVM ToolsAssignedEditor { get; }
        public VerificationIdCardVM IdCard { get; }

        public VerificationsMainEditorVM(IDisplayManagerInfo info) : base(info, 0, true)
        {
            // The child editors are registered in the order info, ID card, tools. The properties
            // expose them so that GetUpdate can read from them.
            InfoEditor = new VerificationInfoEditorVM(info);
            AddChildEditor(InfoEditor);

            IdCard = new VerificationIdCardVM(info);
            AddChildEditor(IdCard);

            ToolsAssignedEditor = new VerificationMasterToolsAssignedVM(info);
            AddChildEditor(ToolsAssignedEditor);
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            // The issue and return ID lists come from ToolsAssignedEditor, so tool assignment
            // changes travel with the same update as the verification data.
            var update = new WcfVerificationUpdate
            {
                Verification = InfoEditor.GetUpdate(),
                Delete = false,
                MasterToolIdsForIssue = ToolsAssignedEditor.GetMasterToolsForIssue(),
                MasterToolIdsForReturn = ToolsAssignedEditor.GetMasterToolsForReturn()
            };

            // The image path from the info editor travels beside the update rather than inside it.
            callback(new VerificationGuiUpdater(update, InfoEditor.NewImageFilePath));
        }

        /// <summary>
        /// A null permission array yields false. The array is indexed by the enum value cast to
        /// int.
        /// </summary>
        public override bool CanAddRemoveSelectedItem()
        {
            // only allow if they have the right permissions
            return mPermissions != null && mPermissions[(int)Permissions.VerificationAddDelete];
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            // Because restore throws here, every update built below has Delete set to true.
            if (restore)
                throw new NotSupportedException("Does not support restore");

            // Empty issue and return arrays mean that a delete carries no tool assignment changes.
            return new VerificationGuiUpdater(new WcfVerificationUpdate
                                              {
                                                  Verification = InfoEditor.GetUpdate(),
                                                  Delete = !restore,
                                                  MasterToolIdsForIssue = new int[0],
                                                  MasterToolIdsForReturn = new int[0]

                                              }, null);
        }

        /// <summary>
        /// The selection is not inspected, so every selection maps to the root location.
        /// </summary>
        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            return EventLog.ROOT_LOCATION_ID;
        }

        /// <summary>
        /// previouslySelectedItemId is not read. The overload is called with the root location and
        /// null, and true is reported once that call returns.
        /// </summary>
        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            CreateNewItem(EventLog.ROOT_LOCATION_ID, null);
            OnCreateNewResult(true);
        }
    }
}
