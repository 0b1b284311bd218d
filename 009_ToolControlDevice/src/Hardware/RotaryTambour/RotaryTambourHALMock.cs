/*
 * Simulated rotary tambour system for use without a board. It reads the tower count and locker hub
 * flag from the preferences file, builds mock towers, and fills their bins from the tower display
 * layout. It reloads the bins whenever a simulator drawer training event arrives. GetInitializer
 * chains the locker hub mock, each tower and the base web camera setup into one combined
 * initializer. Afterwards the web camera is handed to every tower. Locker hub properties forward
 * to the hub mock and cannot be set.
 */
using GuiShared.Device.Hardware.Interfaces;
using System;
using System.Collections.Generic;
using Common;
using Common.EventAggregator.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.Configuration;
using ToolControlDevice.Hardware.LockerHub;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static GuiShared.Events;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    /// <summary>
    /// NonWpf mock used when there is no Cbi board attached
    /// </summary>
    public class RotaryTambourHALMock : AbstractHALMockWithWebCam, IRotaryTambourSystem
    {
        /// <summary>
        /// A fixed version string, since no board is queried.
        /// </summary>
        public string CbiVersion { get; set; } = "Cbi Emulator";

        public RotaryTambourHALMock(IDeviceInfo deviceInfo, bool simulateInitWithWait = false, bool startWithCalNeeded = false)
            : base(deviceInfo, simulateInitWithWait, 1)
        {
            try
            {
                var prefsFileSetup = LockerHubPreferences.LoadFromFile(deviceInfo.Device.SerialNumber);
                // A missing TxInfo gives no locker hub, and missing Towers gives one tower.
                LockerHubAttached = prefsFileSetup.TxInfo?.LockerHubAttached ?? false;
                NumRotaryTambourTowers = prefsFileSetup.TxInfo?.Towers?.Count ?? 1;
            }
            catch (Exception)
            {
                // Any failure reading the file, including a missing file, gives one tower and no
                // locker hub.
                Common.Log.Write("Failed to load preferences file, defaulting to standard 1 tower configuration");
                LockerHubAttached = false;
                NumRotaryTambourTowers = 1;
            }

            if (LockerHubAttached)
            {
                // Without a hub, the locker hub properties below all return null.
                LockerHubHardwareMock = new LockerHubHALMock(deviceInfo, simulateInitWithWait);
            }

            // Towers must exist before LoadTambourBins, which indexes this array by each display's
            // DeviceIndex.
            RotaryTambourTowers = new RotaryTambourTowerMock[NumRotaryTambourTowers];
            for (var i = 0; i < NumRotaryTambourTowers; i++)
            {
                RotaryTambourTowers[i] = new RotaryTambourTowerMock(deviceInfo, i);
            }

            LoadTambourBins();

            // Dispose undoes this subscription.
            mDeviceInfo.EventManager.GetEvent<GuiShared.Events.SimulatorDrawerTrainingInfoEvent>().Subscribe(OnSimulatorTriggerEvent, ThreadOption.UIThread, true);
        }

        public override void Dispose()
        {
            Common.Log.Write("Mock Dispose");

            // Unsubscribing first stops the handler from reloading bins into towers that are being
            // disposed.
            mDeviceInfo.EventManager.GetEvent<GuiShared.Events.SimulatorDrawerTrainingInfoEvent>().Unsubscribe(OnSimulatorTriggerEvent);

            foreach (var tower in RotaryTambourTowers)
            {
                tower.Dispose();
            }

            base.Dispose();
        }

        /// <summary>
        /// The modes argument is ignored; any training event triggers a full reload.
        /// </summary>
        private void OnSimulatorTriggerEvent(DrawerSignatureCollectionModes modes)
        {
            LoadTambourBins();
        }

        private void LoadTambourBins()
        {
            // Builds one display per tower from the device setup and passes its columns to the
            // matching mock tower.
            foreach (var display in UserControls.TowerDisplay.TowerDisplayBuilder(mDeviceInfo, null, NumRotaryTambourTowers))
            {
                (RotaryTambourTowers[display.DeviceIndex] as RotaryTambourTowerMock).LoadTambourBins(display.Columns);
            }
        }

        #region Interface IRotaryTambourSystem

        public int NumRotaryTambourTowers { get; set; }
        public IRotaryTambourTower[] RotaryTambourTowers { get; set; }

        /// <summary>
        /// Retrieve the tower device interface to which the specified bin address resides
        /// </summary>
        public IRotaryTambourTower GetTowerInterfaceForBinAddress(int binAddress)
        {
            if (RotaryTambourTowers == null)
            {
                return null;
            }

            var index = WcfCompartment.GetTambourDeviceNumber(binAddress);
            // Same rule as the real layer. Example: with 1 tower, any device number above 0 throws
            // InvalidData.
            if (index > NumRotaryTambourTowers - 1)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.InvalidData,
                    ConditionLocations.RotaryTambourHALMock_GetTowerInterface,
                    $"Requested tower index {index} outside available items count {NumRotaryTambourTowers}"));
            }

            return RotaryTambourTowers[index];
        }

        public bool LockerHubAttached { get; set; }

        #endregion

        #region IHardware interface members

        public IHardwareInitializer GetInitializer(IDeviceInfo deviceInfo, ILockerHubMainHw hw)
        {
            // The order is locker hub mock first, then each tower in index order, then the base
            // initializer built from the device parameters.
            var list = new List<Func<IHardwareInitializer>>();
            if (LockerHubHardwareMock != null)
            {
                list.Add(() => LockerHubHardwareMock.GetInitializer(deviceInfo, hw));
            }
            // A foreach variable is new on each iteration, so each lambda keeps its own tower.
            foreach (RotaryTambourTowerMock tower in RotaryTambourTowers)
            {
                list.Add(() => tower.GetInitializer());
            }
            list.Add(() => GetInitializer(deviceInfo.DeviceParameters));

            return new HardwareInitializerCombined(list, ConditionLocations.RotaryTambourHALMock_Init);
        }

        /// <summary>
        /// Towers can only get the camera after the base initialization has created
        /// WebCameraInterface.
        /// </summary>
        protected override void InitializerUtilityCallback(ConditionInfo result)
        {
            base.InitializerUtilityCallback(result);

            // We have to do more initialization here that has dependencies on other items
            foreach (var tower in RotaryTambourTowers)
            {
                tower.WebCameraInterface = WebCameraInterface;
            }
        }

        #endregion

        #region ILockerHubHAL interface

        /// <summary>
        /// Null when the preferences do not report an attached locker hub.
        /// </summary>
        public LockerHubHALMock LockerHubHardwareMock { get; }

        /// <summary>
        /// Values come only from the hub mock; assigning throws NotSupportedException.
        /// </summary>
        public IHardwareCommandExecuter DoorControlInterface
        {
            get => LockerHubHardwareMock?.DoorControlInterface;
            set => throw new NotSupportedException();
        }

        public LockerHub.DropChute.IDropChuteDoors DropChuteDoorInterface
        {
            get => LockerHubHardwareMock?.DropChuteDoorInterface;
            set => throw new NotSupportedException();
        }

        public LockerHub.DropChute.IDropChuteScanner DropChuteScannerInterface
        {
            get => LockerHubHardwareMock?.DropChuteScannerInterface;
            set => throw new NotSupportedException();
        }

        public IFxDoorStateChangeProvider DoorStateChangeInterface
        {
            get => LockerHubHardwareMock?.DoorStateChangeInterface;
            set => throw new NotSupportedException();
        }

        #pragma warning disable 67
        /// <summary>
        /// Never raised here; warning 67 is suppressed for that reason.
        /// </summary>
        public event Action<int, bool> DoorStateChangedEvent;
        #pragma warning restore 67

        /// <summary>
        /// Returns null when there is no hub mock.
        /// </summary>
        public IHardwareInitializer GetDoorControlRecoveryInitializer(FxSetupDisplay setupInfo, bool bypassOpenDoorCheck)
        {
            return LockerHubHardwareMock?.GetDoorControlRecoveryInitializer(setupInfo, bypassOpenDoorCheck);
        }

        /// <summary>
        /// Explicit implementation that routes the interface's Shutdown to the base class version.
        /// </summary>
        void ILockerHubHAL.Shutdown(Action<ConditionCodes> callback)
        {
            base.Shutdown(callback);
        }

        #endregion

        #region IWebCamParent interface

        /// <summary>
        /// Explicit implementation so the interface reads and writes the base class's camera
        /// property.
        /// </summary>
        IWebCameraProvider IWebCamParent.WebCameraInterface
        {
            get => base.WebCameraInterface;
            set => base.WebCameraInterface = value;
        }

        #endregion
    }
}
