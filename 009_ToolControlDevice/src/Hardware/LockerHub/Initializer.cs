/*
 * Supplies the locker hub's hardware start-up steps to the shared initializer base as an ordered
 * list of factories for the FX setup, CBI board and drop chute initializers. All of them are built
 * from the same device info, hardware and preferences that the constructor stores.
 */
using System;
using System.Collections.Generic;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.CbiBoard;
using ToolControlDevice.Hardware.DropChute;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub
{
    internal class Initializer : AbstractHardwareInitializer
    {
        private readonly ILockerHubMainHw mHw;
        private readonly IDeviceInfo mDeviceInfo;
        private readonly LockerHubPreferences mPreferences;

        public Initializer(IDeviceInfo deviceInfo, ILockerHubMainHw hw, LockerHubPreferences preferences) : base(ConditionLocations.LockerHubInitializer)
        {
            mDeviceInfo = deviceInfo;
            mHw = hw;
            mPreferences = preferences;
        }

        /// <summary>
        /// Each entry is a lambda, so no sub-initializer exists until its factory is invoked.
        /// mHw.HardwareLayer and mHw.FxSetup are read at that moment, not when the list is built.
        /// </summary>
        protected override List<Func<IHardwareInitializer>> GetInitTaskList()
        {
            return new List<Func<IHardwareInitializer>>
            {
                () => new InitializerFxSetup(mDeviceInfo, mHw, mPreferences),
                () => new ToolControlDevice.Hardware.CbiBoard.Initializer(mHw.HardwareLayer, mHw.FxSetup, 35, false),
                () => new ToolControlDevice.Hardware.DropChute.Initializer(mHw),
            };
        }


    }
}
