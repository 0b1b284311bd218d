/*
 * Extends the locker hub state manager for a rotary tambour device by adding a dashboard widget
 * manager and a tambour-specific compartment workflow dialog. The widget manager is created on
 * every hardware init result before the base handling runs, and it is disposed before the base
 * teardown. Init error handling and the interface members forward to inherited behaviour
 * unchanged.
 */
using GuiShared;
using GuiShared.Device;
using System;
using System.Windows.Input;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.UserControls;
using ToolControlDevice.Hardware.RotaryTambour.UserControls;
using ToolControlDevice.Login;
using ToolControlDevice.Tools;
using ToolControlGUI;
using ToolControlGUI.Dashboard;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Common.EventAggregator.Events;
using GuiShared.Device.Hardware.BatteryStatus;
using ToolControlGUI.Tools;
using ToolControlDevice.Hardware;
using ToolControlDevice.Hardware.Locker;
using ToolControlDevice.Hardware.Locker.UserControls;
using GuiShared.Device.Hardware;

namespace ToolControlDevice.StateManagers
{
    public class RotaryTambourStateManager : LockerHubStateManager, IPortalStateManager
    {
        public RotaryTambourStateManager(IDeviceInfo deviceInfo, bool testMode = false) : base(deviceInfo, testMode)
        {
        }

        protected override void DeviceSpecificDispose()
        {
            // Disposed first so the widgets go before the base class tears down hardware and
            // subscriptions.
            WidgetManager?.Dispose();
            base.DeviceSpecificDispose();
        }

        protected override AbstractCompartmentWorkFlowSelectVM GetCompartmentWorkFlowSelectVM(WcfDropOffDeviceLogInInfo loginInfo, Action logOutCallback)
        {
            // Chosen by the base class when a drop-off login needs a workflow selection; the
            // tambour view shares the tool list's display cache.
            return new RotaryTambourCompartmentWorkFlowSelectVM(mDeviceInfo, ToolListManager.ToolDisplayCache, loginInfo, logOutCallback);
        }

        protected override StateManagerStates OnInitHardwareResultSpecific(ConditionInfo result)
        {
            // A new manager is built on every init result, failed ones included, and starts
            // selected; the notification lets bindings pick up the new instance.
            WidgetManager = new WidgetManagerVM(mDeviceInfo, new WidgetFactoryDevice(mDeviceInfo)) {IsSelected = true};
            OnPropertyChanged(nameof(WidgetManager));
            return base.OnInitHardwareResultSpecific(result);
        }

        public override void HandleInitializeError(ConditionInfo result, System.Collections.Generic.List<ConditionInfo> additionalConditions,
                                                   bool isLogInAttempt, Action<ConditionCodes> resultCallback)
        {
            // Passes every argument to the base unchanged.
            base.HandleInitializeError(result, additionalConditions, isLogInAttempt, resultCallback);
        }

        public WidgetManagerVM WidgetManager { get; private set; }

        /// <summary>
        /// Null whenever ToolListManager is null.
        /// </summary>
        public DeviceStatusVM DeviceStatus => ToolListManager?.DeviceStatus;
        /// <summary>
        /// Explicit interface members that forward to the inherited implementations.
        /// </summary>
        bool IPortalStateManager.IsConnectedToService => IsConnectedToService;
        ICommand IPortalStateManager.MenuCommand => MenuCommand;
    }
}
