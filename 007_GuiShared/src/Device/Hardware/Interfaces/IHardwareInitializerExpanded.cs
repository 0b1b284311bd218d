/*
 * Extends a hardware initializer with a list of additional ConditionInfo results.
 */
using System.Collections.Generic;
using GuiShared.ViewModels;
using ToolControlSystem;

namespace GuiShared.Device.Hardware.Interfaces
{
    public interface IHardwareInitializerExpanded : IHardwareInitializer
    {
        List<ConditionInfo> AdditionalConditions { get; }
    }
}
