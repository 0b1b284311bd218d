using System;
using System.Collections.Generic;
using System.Linq;
using AndonLights;
using Common;
using Common.EventAggregator.Events;
using Database;
using Database.Getters;
using ToolControlSystem.Enums;
using static GuiShared.Events;

namespace ToolControlDevice
{
    /// <summary>
    /// Drives the USB signal tower from the statuses of the tools at the device: red blinks when
    /// any status type asks for blinking, is solid when any asks for solid, otherwise off. A device
    /// without the tower (or its driver) only logs that once.
    /// </summary>
    public class AndonLightMonitor : IDisposable
    {
        private readonly IDeviceInfo mInfo;
        private readonly int mLocationId;
        private readonly AndonLight mAndonLight = new AndonLight();
        private readonly object mLockObject = new object();
        private bool mIsOpen;
        private LightState? mLastRedState;

        public AndonLightMonitor(IDeviceInfo info, int locationId)
        {
            mInfo = info;
            mLocationId = locationId;
        }

        public void Init()
        {
            try
            {
                AndonLight.Usb_Qu_Open();
                mIsOpen = true;
            }
            catch (Exception ex)
            {
                Log.Write(Log.Type.Information, $"Andon light not available: {ex.Message}");
                return;
            }

            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolsUpdated, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<StatusTypeUpdateEvent>().Subscribe(OnStatusTypeUpdated, ThreadOption.BackgroundThread, true);
            Update();
        }

        private void OnToolsUpdated(List<int> toolIds)
        {
            Update();
        }

        private void OnStatusTypeUpdated(int statusTypeId)
        {
            Update();
        }

        private void Update()
        {
            try
            {
                List<StatusTypeAndonCustomBehaviors> behaviors;
                using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    connection.Open();
                    var statusIds = new WcfToolStatusGetter(connection).FilterByToolDeviceLocationId(mLocationId).Select(s => s.StatusID).Distinct();
                    behaviors = new WcfStatusTypeGetter(connection).FilterByPrimaryKeys(statusIds).Select(t => t.AndonLightBehavior).ToList();
                }

                var red = behaviors.Contains(StatusTypeAndonCustomBehaviors.Blink) ? LightState.Blink
                    : behaviors.Contains(StatusTypeAndonCustomBehaviors.Solid) ? LightState.On
                    : LightState.Off;

                lock (mLockObject)
                {
                    // The tower is written only on a change, and not after Dispose closed it.
                    if (!mIsOpen || red == mLastRedState)
                        return;

                    Log.Write($"Andon light red {red}");
                    if (mAndonLight.Set(new AndonState(red)))
                        mLastRedState = red;
                }
            }
            catch (Exception ex)
            {
                Log.Write(Log.Type.Error, $"{ConditionLocations.AndonLightMonitor_Update}: {ex}");
            }
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolsUpdated);
            mInfo.EventManager.GetEvent<StatusTypeUpdateEvent>().Unsubscribe(OnStatusTypeUpdated);

            lock (mLockObject)
            {
                if (!mIsOpen)
                    return;

                mIsOpen = false;
                try
                {
                    AndonLight.Usb_Qu_Close();
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
        }
    }
}
