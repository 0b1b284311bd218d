/*
 * Backs the About screen: it exposes a fixed software version string, needs a server connection
 * and grants permission to every principal. It edits nothing, so each item, selection and update
 * operation inherited from the main-editor base throws NotSupportedException.
 */
using System;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.AdminClient
{
    public class AboutVM : AbstractMainEditorVM
    {
        #region Interface

        /// <summary>
        /// Hard-coded literal read by the view; it is not taken from assembly metadata.
        /// </summary>
        public string SoftwareVersion { get; } = "9.18.1.0403";

        #endregion

        #region Construction and Destruction

        public AboutVM(IAdminInfo info)
            : base(info, principalLevel: PrincipalPermissions.AlwaysHavePermissions, serverConnectionNeeded: true)
        {
        }

        #endregion

        #region Helpers

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            throw new NotSupportedException();
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            throw new NotSupportedException();
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            throw new NotSupportedException();
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
