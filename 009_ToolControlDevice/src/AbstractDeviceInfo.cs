using GuiShared;
using GuiShared.Device;
using ToolControlDevice.StateManagers;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using static GuiShared.Events;

namespace ToolControlDevice
{
    /// <summary>
    /// The device as the device application sees it: the shared device base with the WPF
    /// platform pieces and the hardware state manager chosen for the device's hardware type.
    /// </summary>
    public abstract class AbstractDeviceInfo : AbstractDeviceBase, IDeviceInfo
    {
        private IStateManager mHardwareLayer;

        protected AbstractDeviceInfo(DeviceInitializerResults initResults)
            : base(initResults, new DisplayManagerBaseBuilderFramework(), new DisplayManagerBaseOperationsFramework())
        {
            WorkAreas = new WorkAreas(this);
            SystemMode = new SystemMode(this);

            EventManager.GetEvent<SoftwareUpdatePendingEvent>().Subscribe(OnSoftwareUpdatePending);
            EventManager.GetEvent<LogOutCompleteEvent>().Subscribe(OnLogOutComplete);
        }

        private string mPendingSoftwareUpdateVersion;

        /// <summary>
        /// The update the service connection downloaded is installed by the software update
        /// shutdown, at once when nobody is logged in, otherwise once the session ends. A null
        /// version withdraws the pending update.
        /// </summary>
        private void OnSoftwareUpdatePending(string version)
        {
            mPendingSoftwareUpdateVersion = version;
            if (version != null && !IsEmployeeLoggedIn)
            {
                RequestSoftwareUpdateShutdown();
            }
        }

        private void OnLogOutComplete(object obj)
        {
            if (mPendingSoftwareUpdateVersion != null)
            {
                RequestSoftwareUpdateShutdown();
            }
        }

        private void RequestSoftwareUpdateShutdown()
        {
            var version = mPendingSoftwareUpdateVersion;
            mPendingSoftwareUpdateVersion = null;
            EventManager.GetEvent<ShutdownRequestEvent>().Publish(new ShutdownRequestInfo(nameof(AbstractDeviceInfo), version, ApplicationType.GetUpdateFileType()));
        }

        /// <summary>
        /// The device keeps its tools' maintenance, past due and status expiration up to date.
        /// </summary>
        protected override bool CreateToolMonitors => true;

        public WorkAreas WorkAreas { get; }

        public SystemMode SystemMode { get; }

        /// <summary>
        /// Creates the state manager for the device's hardware type.
        /// </summary>
        protected abstract IStateManager CreateHardwareLayer();

        public IStateManager HardwareLayer
        {
            get { return mHardwareLayer; }
            private set
            {
                mHardwareLayer = value;
                OnPropertyChanged(nameof(HardwareLayer));
                OnPropertyChanged(nameof(HardwareLayerBase));
            }
        }

        public override IStateManagerBase HardwareLayerBase => HardwareLayer;

        public bool IsDeviceAdmin => IsEmployeeLoggedIn && CurrentEmployeePermissionsAtDevice[(int)Permissions.AdminModeMenu];

        public CustomizationManager CustomizationOptions => (mPlatformSpecificOperationsHandler as IDisplayManagerBaseOperationsFramework)?.CustomizationOptions;

        /// <summary>
        /// The state manager is assigned before its hardware starts initializing, so the hardware
        /// layer finds it through HardwareLayer.
        /// </summary>
        protected override void AssignHardwareLayer()
        {
            HardwareLayer = CreateHardwareLayer();
            HardwareLayer.Reinitialize();
        }

        public override bool AreThereUnsavedChanges()
        {
            return base.AreThereUnsavedChanges() || (HardwareLayer?.AreThereUnsavedChanges() ?? false);
        }

        public override void Dispose()
        {
            EventManager.GetEvent<SoftwareUpdatePendingEvent>().Unsubscribe(OnSoftwareUpdatePending);
            EventManager.GetEvent<LogOutCompleteEvent>().Unsubscribe(OnLogOutComplete);

            if (mHardwareLayer != null)
            {
                mHardwareLayer.Dispose();
                mHardwareLayer = null;
            }

            base.Dispose();
        }
    }
}
