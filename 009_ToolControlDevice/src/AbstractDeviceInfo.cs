using GuiShared;
using GuiShared.Device;
using ToolControlDevice.StateManagers;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;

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
        }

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
            if (mHardwareLayer != null)
            {
                mHardwareLayer.Dispose();
                mHardwareLayer = null;
            }

            base.Dispose();
        }
    }
}
