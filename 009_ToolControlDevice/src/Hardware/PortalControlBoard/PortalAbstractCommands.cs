/*
 * Maps high-level portal commands to their condition locations and a logging flag, and gives
 * portal commands a common way to run their hardware command list. A subclass supplies
 * CommandList. Start puts that list into a HardwareCommandQueue tagged with the command's
 * location, and on completion reports the result to the per-run callback and then to the
 * constructor's callback.
 */
using System;
using System.Collections.Generic;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlSystem.Wcf;
using Common;

namespace ToolControlDevice.Hardware.PortalControlBoard
{
    public static class PortalHighLevelCommandsExtensions
    {
        public static ConditionLocations GetConditionLocation(this PortalHighLevelCommands command)
        {
            switch (command)
            {
                case PortalHighLevelCommands.OpenDoorLock:
                    return ConditionLocations.RemoteCommandOpenDrawerLock;
                case PortalHighLevelCommands.SetLcdText:
                    return ConditionLocations.DepSetLcdText;
                case PortalHighLevelCommands.GetSwitchStates:
                    return ConditionLocations.DepGetSwitchStates;

                // Any command not listed throws NotImplementedException, so a new
                // PortalHighLevelCommands value needs a case here and in LogCommandSend.
                default:
                    throw new NotImplementedException();
            }
        }
        public static bool LogCommandSend(this PortalHighLevelCommands command)
        {
            switch (command)
            {
                case PortalHighLevelCommands.SetLcdText:
                case PortalHighLevelCommands.OpenDoorLock:
                    return true;
                // The switch state query is the only listed command excluded from send logging.
                case PortalHighLevelCommands.GetSwitchStates:
                    return false;

                default:
                    throw new NotImplementedException();
            }
        }
    }

    public abstract class AbstractPortalControlCommand
    {
        private readonly Action<ToolControlSystem.ConditionInfo> mCallerCallback;
        private Action<ToolControlSystem.ConditionInfo> mQueueCallback;

        protected AbstractPortalControlCommand(PortalHighLevelCommands portalCommand, Action<ToolControlSystem.ConditionInfo> callback)
        {
            mCallerCallback = callback;
            PortalCommand = portalCommand;
        }

        internal PortalHighLevelCommands PortalCommand { get; }

        public void Start(IHardwareCommandExecuter hardware, Action<ToolControlSystem.ConditionInfo> finishedCallback = null)
        {
            mQueueCallback = finishedCallback;
            // GetConditionLocation runs first and throws for unmapped commands before any queue is
            // created; CommandList is read from the subclass on each Start.
            var hwQueue = new Hardware.Commands.HardwareCommandQueue(hardware, PortalCommand.GetConditionLocation(), CommandList, 100);
            hwQueue.Start(OnCommandQueueCompleted);
        }

        protected abstract List<IHardwareCommandProvider> CommandList { get; }

        private void OnCommandQueueCompleted(ToolControlSystem.ConditionInfo result)
        {
            // The per-run callback runs before the caller's callback, and either may be null.
            mQueueCallback?.Invoke(result);
            mCallerCallback?.Invoke(result);
        }
    }
}
