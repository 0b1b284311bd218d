/*
 * Sends a list of hardware commands to one device strictly one at a time, each only after the
 * previous one has reported back. The queue puts its own handler into each command's
 * ResultsCallback, so every result re-enters OnHardwareResponse, which either stops on a failure
 * or sends the next command. A null entry is a pause that sleeps the current thread. Start's
 * callback gets Success when the queue runs empty, or one failure condition tagged with the
 * location and the count of unsent commands.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Commands
{
    public class HardwareCommandQueue
    {
        public Queue<IHardwareCommandProvider> Commands { get; }

        private readonly ConditionLocations mLocation;
        private readonly IHardwareCommandExecuter mHardware;
        private Action<ConditionInfo> mCallback;
        private readonly int mNullSentinelCommandDelayMilliSec;

        public HardwareCommandQueue(IHardwareCommandExecuter hardware, ConditionLocations location, List<IHardwareCommandProvider> commands = null, int nullSentinelCommandDelayMilliSec = 100)
        {
            mHardware = hardware;
            mLocation = location;
            mNullSentinelCommandDelayMilliSec = nullSentinelCommandDelayMilliSec;
            // A null list gives an empty queue, and Start on an empty queue reports Success
            // straight away.
            Commands = new Queue<IHardwareCommandProvider>(commands ?? new List<IHardwareCommandProvider>());
        }

        public void Start(Action<ConditionInfo> callback = null)
        {
            mCallback = callback;
            // Entering the handler with Success is what sends the first command.
            OnHardwareResponse(CommandResults.Success);
        }

        private void OnHardwareResponse(CommandResults result)
        {
            if (result != CommandResults.Success)
            {
                // Unknown, a result no reply ever set, maps to DeviceBusy; any other failure maps
                // to DeviceError. The count excludes the failed command, which was dequeued before
                // it was sent.
                mCallback?.Invoke(new ConditionInfo(result == CommandResults.Unknown ? ConditionCodes.DeviceBusy : ConditionCodes.DeviceError, mLocation, $"{result}, {Commands.Count} commands remaining"));
                return;
            }

            if (Commands.Count > 0)
            {
                var cmd = Commands.Dequeue();
                if (cmd == null)
                {
                    // The next step runs recursively on the same thread, so consecutive nulls add
                    // their delays.
                    Thread.Sleep(mNullSentinelCommandDelayMilliSec);   // Use to insert a delay between commands                    
                    OnHardwareResponse(CommandResults.Success);
                    return;
                }

                // Set before sending so the command's completion comes back here; any callback
                // already on the command is replaced.
                cmd.ResultsCallback = OnHardwareResponse;
                mHardware.SendCommandToDevice(cmd);
                return;
            }

            mCallback?.Invoke(new ConditionInfo(ConditionCodes.Success, mLocation, null));
        }
    }
}
