/*
 * Holds the real rotary tambour hardware: the tower interfaces, the locker hub door and drop chute
 * interfaces, and a web camera. The Initializer returned by GetInitializer fills these in.
 * GetTowerInterfaceForBinAddress maps a bin address to its tower. Shutdown disposes whatever was
 * created and then reports Success.
 */
using System;
using Common;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.CbiBoard;
using ToolControlDevice.Hardware.LockerHub;
using ToolControlDevice.Hardware.LockerHub.Configuration;
using ToolControlDevice.Hardware.LockerHub.DropChute;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    internal class HwAbstractionLayer : IRotaryTambourSystem
    {
        /// <summary>
        /// Starts at 1, and Initializer.GetInitTaskList overwrites it with the configured tower
        /// count.
        /// </summary>
        public int NumRotaryTambourTowers { get; set; } = 1;

        public HwAbstractionLayer()
        {
        }

        #region IRotaryTambourSystem members

        /// <summary>
        /// Stays null until Initializer.GetInitTaskList allocates the array.
        /// </summary>
        public IRotaryTambourTower[] RotaryTambourTowers { get; set; }

        /// <summary>
        /// Retrieve the tower device interface to which the specified bin address resides
        /// </summary>
        public IRotaryTambourTower GetTowerInterfaceForBinAddress(int binAddress)
        {
            // Before initialization, callers get null rather than an exception.
            if (RotaryTambourTowers == null)
            {
                return null;
            }

            var index = WcfCompartment.GetTambourDeviceNumber(binAddress);
            // Example: with 2 towers, a bin whose device number is 2 fails because 2 > 1, so it
            // throws InvalidData.
            if (index > NumRotaryTambourTowers - 1)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.InvalidData,
                    ConditionLocations.RotaryTambourHALMock_GetTowerInterface,
                    $"Requested tower index {index} outside available items count {NumRotaryTambourTowers}"));
            }

            return RotaryTambourTowers[index];
        }

        public bool LockerHubAttached { get; set; }

        public string CbiVersion { get; set; }

        #endregion

        #region IWebCamParent interface members

        public IWebCameraProvider WebCameraInterface { get; set; }

        #endregion

        #region IHardware interface members

        public IHardwareInitializer GetInitializer(IDeviceInfo deviceInfo, ILockerHubMainHw hw)
        {
            // Passing null setup info makes Initializer load LockerHubPreferences from file for
            // this device's serial number.
            return new Initializer(null, this, hw, deviceInfo);
        }

        public void Shutdown(Action<ConditionCodes> callback)
        {
            if (RotaryTambourTowers != null)
            {
                // Towers are disposed but the array is kept. Each other interface is set to null
                // after disposal, so a second Shutdown skips it.
                foreach (var tower in RotaryTambourTowers)
                {
                    tower.Dispose();
                }
            }

            if (DoorControlInterface != null)
            {
                DoorControlInterface.Dispose();
                DoorControlInterface = null;
            }

            if (DropChuteDoorInterface != null)
            {
                DropChuteDoorInterface.Dispose();
                DropChuteDoorInterface = null;
            }

            if (DropChuteScannerInterface != null)
            {
                DropChuteScannerInterface.Dispose();
                DropChuteScannerInterface = null;
            }

            if (WebCameraInterface != null)
            {
                WebCameraInterface.Dispose();
                WebCameraInterface = null;
            }

            // The callback always gets Success; a failure while disposing would throw before this
            // point instead.
            if (callback != null)
            {
                callback(ConditionCodes.Success);
            }
        }

        #endregion

        #region ILockerHubHAL interface members

        public IHardwareCommandExecuter DoorControlInterface { get; set; }
        public IDropChuteDoors DropChuteDoorInterface { get; set; }
        public IDropChuteScanner DropChuteScannerInterface { get; set; }
        public IFxDoorStateChangeProvider DoorStateChangeInterface { get; set; }

        #pragma warning disable 67
        /// <summary>
        /// This class never raises the event; it exists for the interface, hence the suppressed
        /// warning 67.
        /// </summary>
        public event Action<int, bool> DoorStateChangedEvent;
        #pragma warning restore 67

        public IHardwareInitializer GetDoorControlRecoveryInitializer(FxSetupDisplay setupInfo, bool bypassOpenDoorCheck)
        {
            // Door recovery uses the Cbi board initializer with its recovery-mode connection timeout.
            return new ToolControlDevice.Hardware.CbiBoard.Initializer(this, setupInfo, ToolControlDevice.Hardware.CbiBoard.Initializer.RECOVERY_MODE_CONNECTION_TIMEOUT_SECONDS, bypassOpenDoorCheck);
        }

        #endregion
    }
}
