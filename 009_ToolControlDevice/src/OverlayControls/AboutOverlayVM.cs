/*
 * Backs an About overlay for one device, exposing the software version, license details read from
 * the license file, and the record of the device's tool. The constructor loads the license, reads
 * the tool once through RefreshItems, then subscribes to three events. Tool and master-tool
 * updates trigger a re-read only when they include this device's tool id, and log-out re-raises
 * change notification for all properties. OnFinished calls Dispose, which removes those
 * subscriptions so the handlers stop once the overlay finishes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Data.Common;
using System.Reflection;
using Common;
using Common.EventAggregator.Events;
using Database;
using GuiShared;
using ToolControlGUI;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Licensing;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlGUI.Tools.DisplayClasses;

namespace ToolControlDevice.OverlayControls
{
    public class AboutOverlayVM : AbstractStandardDeviceOverlayVM
    {
        /// <summary>
        /// Set only through SelectedToolDisplay so bindings are notified; it stays null until a
        /// database read succeeds.
        /// </summary>
        private ToolDisplay mSelectedToolDisplay;
        private readonly IDeviceInfo mDeviceInfo;
        public ToolDisplay SelectedToolDisplay
        {
            get => mSelectedToolDisplay;
            private set
            {
                mSelectedToolDisplay = value;
                OnPropertyChanged(nameof(SelectedToolDisplay));
            }
        }

        /// <summary>
        /// Gets the software version as a string.
        /// </summary>
        public string SoftwareVersion { get; } = "9.18.1.0403";

        public ICommand EditToolMaintenanceCommand { get; }

        public IDeviceInfo DeviceInfo  => mDeviceInfo;
        

        public AboutOverlayVM(IDeviceInfo info) :
            base(GUIStrings.About, info)
        {
            mDeviceInfo = info;

            EditToolMaintenanceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolMaintenance)
            {
                CanExecuteDelegate = (x) => false,
                ExecuteDelegate = (x) => { }
            };

            LicenseInfo = new LicenseInfoVM();
            // A missing or unreadable license file is logged and swallowed, so the overlay still
            // opens with whatever LicenseInfo holds after the failed load.
            try
            {
                LicenseInfo.LoadFromFile(new FileTypesLocator(FileTypes.LicenseFile).FullPath);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            
            RefreshItems();

            mDeviceInfo.EventManager.GetEvent<Events.LogOutCompleteEvent>().Subscribe(OnLogOutCompleteEvent, true);
            mDeviceInfo.EventManager.GetEvent<Events.ToolUpdateEvent>().Subscribe(OnToolUpdatedEvent, true);
            // Master-tool updates are delivered on a background thread, so RefreshItems and its
            // change notification can run off the UI thread.
            mDeviceInfo.EventManager.GetEvent<Events.MasterToolUpdateEvent>().Subscribe(OnMasterToolUpdatedEvent, ThreadOption.BackgroundThread, true);
        }

        private void OnMasterToolUpdatedEvent((List<int>, List<int>) update) 
        {
            // Only the second list is used; a null list makes the null-conditional comparison
            // false, so (ids, null) or (ids, empty) triggers nothing.
            if (update.Item2?.Count > 0) 
            { 
                OnToolUpdatedEvent(update.Item2);
            }
        }

        private void OnToolUpdatedEvent(List<int> updatedList) 
        {
            // With ToolId 7, an update list [3, 7] refreshes and [3, 5] does not.
            if (updatedList.Contains(mDeviceInfo.Device.ToolId.Value))
            {
                RefreshItems();
            }
        }

        private void OnLogOutCompleteEvent(object obj)
        {
            // An empty property name tells bindings that every property changed, so all bound
            // values are re-read after log-out.
            OnPropertyChanged(string.Empty);
        }

        public void Dispose()
        {
            mDeviceInfo.EventManager.GetEvent<Events.LogOutCompleteEvent>().Unsubscribe(OnLogOutCompleteEvent);
            mDeviceInfo.EventManager.GetEvent<Events.ToolUpdateEvent>().Unsubscribe(OnToolUpdatedEvent);
            mDeviceInfo.EventManager.GetEvent<Events.MasterToolUpdateEvent>().Unsubscribe(OnMasterToolUpdatedEvent);
        }

        public LicenseInfoVM LicenseInfo { get; }

        private void RefreshItems()
        {
            try
            {
                // Without database access the read is skipped and SelectedToolDisplay keeps its
                // previous value; the using block closes the connection even when the query
                // throws.
                if (mDeviceInfo.SupportsDbAccess)
                {
                    using (DbConnection conn = DalFactory.GetDbConnection(Info.DbConnectionString))
                    {
                        conn.Open();
                        SelectedToolDisplay = new ToolDisplayGetter(conn, mDeviceInfo.UserDefinedFieldCache).GetByPrimaryKey(mDeviceInfo.Device.ToolId.Value);
                    }
                }


            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        protected override void OnFinished()
        {
            Dispose();
            base.OnFinished();
        }
    }
}
