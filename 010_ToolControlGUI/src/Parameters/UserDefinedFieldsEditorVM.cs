/*
 * An editor for the titles of the two user-defined tool fields. It loads both titles from the
 * service parameters and marks itself changed whenever either title is set. GetUpdate returns
 * parameters that carry only these two titles.
 */
using System;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Parameters
{
    public class UserDefinedFieldsEditorVM : AbstractServiceParametersEditorVM
    {
        protected override Permissions CanEditPermission => Permissions.ToolSettings_UserDefinedFields;

        public UserDefinedFieldsEditorVM(IDisplayManagerInfo info, Func<bool> isChangedCallback) : base(info, isChangedCallback)
        {
            RefreshDisplay();
        }

        /// <summary>
        /// An update with both titles null is ignored. If either title is present, the update goes
        /// on to the base handling.
        /// </summary>
        protected override void OnSettingsUpdate(WcfServiceParameters update)
        {
            if (update.UserDefinedFieldTitleTool01 != null || update.UserDefinedFieldTitleTool02 != null)
                base.OnSettingsUpdate(update);
        }

        protected override bool DiscardUserEditsOnUpdate => true;

        private string mUserDefinedFieldTitle01;
        public string UserDefinedFieldTitle01
        {
            get => mUserDefinedFieldTitle01;
            // Any assignment sets IsChanged, even one that keeps the same value.
            set { mUserDefinedFieldTitle01 = value; IsChanged = true; OnPropertyChanged(); }
        }

        private string mUserDefinedFieldTitle02;
        public string UserDefinedFieldTitle02
        {
            get => mUserDefinedFieldTitle02;
            set { mUserDefinedFieldTitle02 = value; IsChanged = true; OnPropertyChanged(); }
        }

        /// <summary>
        /// Writes the backing fields directly, bypassing the setters, so loading values does not
        /// set IsChanged. No property change notification is raised here.
        /// </summary>
        protected override void RefreshDisplay(WcfServiceParameters serviceParams)
        {
            mUserDefinedFieldTitle01 = serviceParams.UserDefinedFieldTitleTool01;
            mUserDefinedFieldTitle02 = serviceParams.UserDefinedFieldTitleTool02;
        }

        protected override WcfServiceParameters GetUpdate()
        {
            return new WcfServiceParameters
            {
                UserDefinedFieldTitleTool01 = UserDefinedFieldTitle01, UserDefinedFieldTitleTool02 = UserDefinedFieldTitle02
            };
        }
    }
}
