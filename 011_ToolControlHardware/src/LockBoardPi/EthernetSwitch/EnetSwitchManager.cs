/*
 * Owns two KSZ8895 Ethernet switch drivers, numbered 0 and 1, each with its own power-down
 * callback, reset callback and SPI provider. Initialize has two paths. In bypass mode it powers
 * both switches off. Otherwise it connects both in turn and then starts them. After that only the
 * second switch can be put to sleep and woken, and in bypass mode those calls report Success
 * without touching hardware. Dispose releases both drivers, and a later call does nothing.
 */
using System;
using System.Threading;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.LockBoardPi.EthernetSwitch
{
    public class EnetSwitchManager : IDisposable
    {
        private const string LOG_PREFIX = "ETH";

        /// <summary>
        /// Fixed at construction. When true, Initialize powers the switches off and the sleep and
        /// wake calls skip the hardware.
        /// </summary>
        private readonly bool mBypassAllSwitchOperations;
        private KSZ8895 mSwitch1;
        private KSZ8895 mSwitch2;

        public EnetSwitchManager(Action<bool> powerDownCallback0, Action<bool> resetCallback0, Action<bool> powerDownCallback1, Action<bool> resetCallback1, bool bypassAllSwitchOperations, Func<ISpiHal> spiHalProviderGetter)
        {
            mBypassAllSwitchOperations = bypassAllSwitchOperations;

            // Both drivers are built even in bypass mode, so PowerOffSwitches has objects to act
            // on. The provider getter is called once for each switch.
            mSwitch1 = new KSZ8895(0, powerDownCallback0, resetCallback0, spiHalProviderGetter());
            mSwitch2 = new KSZ8895(1, powerDownCallback1, resetCallback1, spiHalProviderGetter());
        }

        public void Dispose()
        {
            // The fields are set to null after disposal, so a second Dispose call does nothing.
            if (mSwitch1 != null)
            {
                mSwitch1.Dispose();
                mSwitch1 = null;
            }
            if (mSwitch2 != null)
            {
                mSwitch2.Dispose();
                mSwitch2 = null;
            }
        }
        public void Initialize()
        {
            if (mBypassAllSwitchOperations)
            {
                PowerOffSwitches();
            }
            else
            {
                // Blocks until both connections finish, and the switches start only after both
                // connected. Wait wraps a failure in an AggregateException.
                Connect().Wait();
                StartSwitches();
            }
        }

        private async System.Threading.Tasks.Task Connect()
        {
            await mSwitch1.Connect();
            await mSwitch2.Connect();
        }

        private void StartSwitches()
        {
            mSwitch1.StartSwitch();
            mSwitch2.StartSwitch();
        }

        private void PowerOffSwitches()
        {
            DisplayLogHelper.Add(LOG_PREFIX, "Powering off switches", "-");
            mSwitch1.IsPowerOn = false;
            mSwitch2.IsPowerOn = false;
        }

        public string Status1FromAllPorts()
        {
            // Always throws, whether or not bypass mode is set.
            throw new NotSupportedException($"Enet Switch read not supported due to switches not being populated on some boards due to shortages.");
        }

        public void SleepSwitch2(Action<HardwareResponseCodes> callback)
        {
            if (mBypassAllSwitchOperations)
            {
                callback?.Invoke(HardwareResponseCodes.Success);
            }
            else
            {
                try
                {
                    mSwitch2.IsPowerOn = false;
                    DisplayLogHelper.Add(LOG_PREFIX, "Switch2 Power OFF", "-");
                    callback?.Invoke(HardwareResponseCodes.Success);
                }
                catch (Exception e)
                {
                    DisplayLogHelper.Add(LOG_PREFIX, "SleepSwitch2: " + e.Message, "-");
                    callback?.Invoke(HardwareResponseCodes.SwitchSleepFailed);
                }
            }
        }

        public void WakeSwitch2(Action<HardwareResponseCodes> callback)
        {
            if (mBypassAllSwitchOperations)
            {
                callback?.Invoke(HardwareResponseCodes.Success);
            }
            else
            {
                try
                {
                    // The restart runs only when the switch goes from off to on. If power was
                    // already on, this just reports Success. After power-on it waits one second
                    // before StartSwitch.
                    var oldValue = mSwitch2.IsPowerOn;
                    mSwitch2.IsPowerOn = true;
                    if (oldValue == false)
                    {
                        Thread.Sleep(1000);
                        mSwitch2.StartSwitch();
                        DisplayLogHelper.Add(LOG_PREFIX, "Switch2 Power ON", "-");
                    }
                    callback?.Invoke(HardwareResponseCodes.Success);
                }
                catch (Exception e)
                {
                    DisplayLogHelper.Add(LOG_PREFIX, "WakeSwitch2: " + e.Message, "-");
                    callback?.Invoke(HardwareResponseCodes.SwitchWakeFailed);
                }
            }
        }
    }
}
