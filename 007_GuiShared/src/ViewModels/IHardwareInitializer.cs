/*
 * Starts hardware initialization, reporting status text through StatusUpdated and the final
 * ConditionInfo through the callback.
 */
using System;
using ToolControlSystem;

namespace GuiShared.ViewModels
{
    public interface IHardwareInitializer
    {
        event Action<string> StatusUpdated;

        void Start(Action<ConditionInfo> callback);
    }
}
