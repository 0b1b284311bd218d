/*
 * Sequential initializer whose task list is the factory list given at construction; the base class
 * runs it in order.
 */
using System;
using System.Collections.Generic;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware
{
    class HardwareInitializerCombined : AbstractHardwareInitializer
    {
        private readonly List<Func<IHardwareInitializer>> mList;

        protected override List<Func<IHardwareInitializer>> GetInitTaskList()
        {
            return mList;
        }

        internal HardwareInitializerCombined(List<Func<IHardwareInitializer>> initializers, ConditionLocations location) : base(location)
        {
            // The list is kept as given, so changes the caller makes before Start affect the run.
            mList = initializers;
        }
    }
}
