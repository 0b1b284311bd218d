/*
 * Presents a service's database connection details, service details and selected admin service
 * connection as a main editor view model. All three values are read once from the supplied admin
 * info when the object is constructed.
 */
using GuiShared;
using GuiShared.GuiUpdaters;
using System;
using ToolControlGUI.AdminClient;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.ServiceInterface
{
    public class ServiceConfigurationVM : AbstractMainEditorVM
    {
        /// <summary>
        /// Only the constructor assigns this, so it keeps the object the admin info returned then,
        /// even if that info later returns a different one.
        /// </summary>
        public WcfDbConnectionInfo DbConnectionInfo { get; private set; }
        public WcfServiceInfo ServiceInfo { get; private set; }
        public AdminServiceConnectionInfo SelectedServiceInfo { get; }

        /// <summary>
        /// Nothing here checks info for null, so a null info fails no later than the first property
        /// read.
        /// </summary>
        public ServiceConfigurationVM(IAdminInfo info)
            : base(info, 0, true)
        {
            DbConnectionInfo = info.DbConnectionInfo;
            ServiceInfo = info.ServiceInfo;
            SelectedServiceInfo = info.SelectedServiceConnectionInfo;
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            throw new NotImplementedException();
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            throw new NotImplementedException();
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            throw new NotImplementedException();
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            throw new NotImplementedException();
        }
    }
}
