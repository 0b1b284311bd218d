/*
 * Builds the ordered list of deferred hardware initializers for a rotary tambour system.
 * Initializer works out the tower count from LockerHubPreferences, loading them from file if none
 * were passed. It allocates the tower objects in the HAL, then queues one control board
 * initializer per tower, plus optional locker hub and web camera initializers.
 * RotaryTambourCbInitializer picks a COM port, probes the board with a version command, and on
 * success attaches the control interface and a door monitor to its tower.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GuiShared.Device.Hardware.Commands;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub;
using ToolControlDevice.Hardware.LockerHub.Configuration;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using ToolControlDevice.Hardware.WebCam;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using GuiShared;
using Common;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    internal class Initializer : AbstractHardwareInitializer
    {
        /// <summary>
        /// Not readonly because GetInitTaskList may replace a null value with loaded or default
        /// preferences.
        /// </summary>
        LockerHubPreferences mSetupInfo;
        private readonly IRotaryTambourSystem mHal;
        private readonly ILockerHubMainHw mLockerHubHw;
        private readonly IDeviceInfo mDeviceInfo;

        #region C'tors - public

        public Initializer(LockerHubPreferences setupInfo, IRotaryTambourSystem hal, ILockerHubMainHw lockerHubHw, IDeviceInfo deviceInfo) : base(ConditionLocations.HwAbstractionLayer)
        {
            mSetupInfo = setupInfo;
            mHal = hal;
            mLockerHubHw = lockerHubHw;
            mDeviceInfo = deviceInfo;
        }

        #endregion

        #region AbstractHardwareInitializer members

        protected override List<Func<IHardwareInitializer>> GetInitTaskList()
        {
            // Setup multiple tambour towers
            // Defaults to 1 tower if there is no data in setupmodule
            int towerCount;

            // Load the setup info from file, if it was not provided
            if (mSetupInfo == null)
            {
                try
                {
                    mSetupInfo = LockerHubPreferences.LoadFromFile(mDeviceInfo.Device.SerialNumber);
                }
                catch (Exception ex)
                {
                    // Any load failure falls back to preferences with no towers and no locker hub,
                    // which produces a single tower with autosearch.
                    Log.Write($"Failed to load lockerhubpreferences, using default single tower config: {ex}");
                    mSetupInfo = new LockerHubPreferences(mDeviceInfo.Device.SerialNumber, null, new RotaryTambourSetupInfo
                    {
                        LockerHubAttached = false,
                        Towers = null
                    })
                    {
                        FxConfig = null,
                    };
                }
            }

            // Missing "towers" defaults to a single tower
            towerCount = mSetupInfo?.TxInfo?.Towers?.Count ?? 1;
            // Check that "towers" exists but is empty
            if (towerCount == 0)
            {
                towerCount = 1;
            }

            mHal.NumRotaryTambourTowers = towerCount;
            // The array is filled now but the factory lambdas read its slots later, when the
            // caller runs them.
            mHal.RotaryTambourTowers = new IRotaryTambourTower[towerCount];

            var list = new List<Func<IHardwareInitializer>>();

            // Single tower
            if (towerCount == 1)
            {
                mHal.RotaryTambourTowers[0] = new RotaryTambourTower(0);
                // A single tower passes no port, so its board is found by autosearch even if the
                // preferences list a port.
                list.Add(() => new RotaryTambourCbInitializer(mHal.RotaryTambourTowers[0], mDeviceInfo));
            }
            else // Multiple towers
            {
                for (var i = 0; i < towerCount; i++)
                {
                    // A for loop shares one variable across iterations, so each lambda captures
                    // its own copy. Without it, every lambda would see towerCount.
                    var tempIndex = i;
                    mHal.RotaryTambourTowers[i] = new RotaryTambourTower(tempIndex);
                    // With several towers, each board must use the ComPort listed for it in the
                    // preferences.
                    list.Add(() => new RotaryTambourCbInitializer(mHal.RotaryTambourTowers[tempIndex], mDeviceInfo, mSetupInfo.TxInfo.Towers[tempIndex].ComPort));
                }
            }

            mHal.LockerHubAttached = mSetupInfo?.TxInfo?.LockerHubAttached ?? false;
            if (mHal.LockerHubAttached)
            {
                // The locker hub initializer is queued after all tower initializers.
                list.Add(()=> new LockerHub.Initializer(mDeviceInfo, mLockerHubHw, mSetupInfo));
            }

            if (mDeviceInfo.DeviceParameters.SecurityCamerasEnabled)
            {
                list.Add(() => new WebCamInitializer(mHal, true));
            }
            else
            {
                Common.Log.Write("Skipping web cam initialization because SecurityCamerasEnabled is false");
            }

            // Nothing is initialized yet; the caller invokes each factory in list order.
            return list;
        }

        #endregion
    }

    internal class RotaryTambourCbInitializer : AbstractComPortDeviceInitializer
    {
        /// <summary>
        /// Null means autosearch over the base class's port list.
        /// </summary>
        private readonly string mHardCodedPort;
        private readonly IRotaryTambourTower mTower;
        private readonly IDeviceInfo mDeviceInfo;

        #region C'tors - public

        public RotaryTambourCbInitializer(IRotaryTambourTower tower, IDeviceInfo deviceInfo)
            :this(tower, deviceInfo, null)
        {

        }

        public RotaryTambourCbInitializer(IRotaryTambourTower tower, IDeviceInfo deviceInfo, string hardCodedPortName)
        {
            mTower = tower;
            mDeviceInfo = deviceInfo;
            mHardCodedPort = hardCodedPortName;
        }

        #endregion

        #region AbstractComPortDeviceInitializer override members

        protected override ConditionLocations StartLocation => ConditionLocations.RotaryTambour_Init_Start;

        protected override ConditionLocations TestResponseLocation => ConditionLocations.RotaryTambour_Init_TestResponse;

        protected override AbstractHardwareCommandExecutor ConstructHardware(string portName)
        {
            // Each probed port gets a fresh serial interface, which opens at 9600 baud with
            // CR-framed packets.
            return new RotaryTambourControlBoard(new HardwareInterface(portName));
        }

        /// <summary>
        /// With a fixed port, only that port is tried, and only if it appears in the base list. The
        /// match is exact and case-sensitive. Otherwise initialization fails with
        /// DEVICE_NOT_AVAILABLE.
        /// </summary>
        protected override IEnumerable<string> GetListOfPortsToTry()
        {
            var portsToTry = base.GetListOfPortsToTry();
            if (mHardCodedPort == null)
            {
                return portsToTry;
            }

            if (portsToTry.Any(p => string.Equals(p, mHardCodedPort)))
            {
                return new[] {mHardCodedPort};
            }

            throw new ToolControlSystem.ToolControlException(new ConditionInfo(ConditionCodes.DEVICE_NOT_AVAILABLE, ConditionLocations.RotaryTambour_Init_HardCodedPort, $"{mHardCodedPort} not available"));
        }

        protected override void SendHardwareTestCommand(PortSearchInfo boardInfo, Action<ConditionCodes, PortSearchInfo> callback)
        {
            // The version request is the liveness probe. A successful reply is stored as the
            // tower's BoardVersion, and the callback runs with the result either way.
            boardInfo.Board.SendCommandToDevice(new GetVersionCommand((result, response) =>
            {
                if (result == ConditionCodes.Success)
                {
                    if (mTower != null)
                    {
                        mTower.BoardVersion = response;
                    }
                }

                callback(result, boardInfo);
            }));
        }

        protected override void OnInitSuccess()
        {
            // mControlBoard is the board the base class kept after a successful probe; the as cast
            // gives null if it is not a tambour controller.
            mTower.RotaryControlInterface = mControlBoard as IRotaryTambourController;
            mTower.DoorController = new OpenAndCloseDoorMonitor(mDeviceInfo, mTower.RotaryControlInterface);
        }

        protected override string GetResultDetailsString()
        {
            // The tower number shown is 1-based. Example: DeviceIndex 0 with no fixed port gives
            // "Tower 1 on autosearch".
            return $"Tower {(mTower == null ? "null" : (mTower.DeviceIndex + 1).ToString())} on {mHardCodedPort ?? "autosearch"}";
        }

        #endregion
    }
}
