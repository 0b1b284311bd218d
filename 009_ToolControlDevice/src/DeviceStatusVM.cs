using System;
using System.Collections.Generic;
using System.Windows.Input;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlSystem.Enums;
using static GuiShared.Events;

namespace ToolControlDevice
{
    /// <summary>
    /// Whether the device's own tool carries an alerted status, kept current from tool updates;
    /// the command opens that tool's statuses.
    /// </summary>
    public class DeviceStatusVM : NotifyPropertyChangedBase, IDeviceStatusVM, IDisposable
    {
        private readonly IDeviceInfo mInfo;
        private readonly Action mStatusChangedCallback;
        private bool mIsDeviceStatusAlerted;

        /// <param name="canShowDeviceAlerts">Whether the alerts may be opened now.</param>
        /// <param name="statusChangedCallback">Called when the alerted state changes; may be null.</param>
        public DeviceStatusVM(IDeviceInfo info, Func<bool> canShowDeviceAlerts, ConditionLocations location, Action statusChangedCallback)
        {
            mInfo = info;
            mStatusChangedCallback = statusChangedCallback;

            ShowDeviceAlertsCommand = new AdvancedCommand(info.ErrorHandlerFactory, location)
            {
                CanExecuteDelegate = x => canShowDeviceAlerts(),
                ExecuteDelegate = x => new CommitToolOverlayVM(mInfo, mInfo.CurrentEmployee, mInfo.Device.ToolId, false, true).Launch()
            };

            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolsUpdated, ThreadOption.BackgroundThread, true);
            Refresh();
        }

        public ICommand ShowDeviceAlertsCommand { get; }

        public bool IsDeviceStatusAlerted
        {
            get { return mIsDeviceStatusAlerted; }
            private set
            {
                mIsDeviceStatusAlerted = value;
                OnPropertyChanged(nameof(IsDeviceStatusAlerted));
            }
        }

        private void OnToolsUpdated(List<int> toolIds)
        {
            if (mInfo.Device?.ToolId is int deviceToolId && toolIds.Contains(deviceToolId))
                Refresh();
        }

        private void Refresh()
        {
            try
            {
                var alerted = mInfo.Device?.ToolId is int deviceToolId && DeviceStatusHelper.IsDeviceStatusAlerted(mInfo, deviceToolId);
                if (alerted == IsDeviceStatusAlerted)
                    return;

                IsDeviceStatusAlerted = alerted;
                mStatusChangedCallback?.Invoke();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolsUpdated);
        }
    }
}
