/*
 * Serializes commands to the portal control board so that at most one is outstanding.
 * CommandRequest starts a command at once when nothing is in flight, and otherwise appends it to a
 * queue. The completion callback, OnPortalCommandFinished, logs the result and waits 100 ms. It
 * then clears the in-flight flag and starts the next queued command. If several are waiting,
 * PrioritizeCommandQueue first rebuilds the queue. The flag and the queue are shared between these
 * paths and are touched only under mCommandQueueLock.
 */
using System.Collections.Generic;
using GuiShared.Device.Hardware.Interfaces;
using Common;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.PortalControlBoard;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Portal
{
    internal class PortalCommandQueue
    {
        private readonly IHardwareCommandExecuter mPortalHardware;
        /// <summary>
        /// True from the moment a command is handed to Start until its completion callback runs.
        /// </summary>
        private bool mCommandInFlight = false;
        /// <summary>
        /// Not readonly, because a prioritized copy replaces this queue when more than one command
        /// is waiting.
        /// </summary>
        private Queue<AbstractPortalControlCommand> mCommandQueue = new Queue<AbstractPortalControlCommand>();
        private readonly object mCommandQueueLock = new object();

        public PortalCommandQueue(IHardwareCommandExecuter portalHardware)
        {
            mPortalHardware = portalHardware;
        }

        /// <summary>
        /// Only pending commands are dropped. A command already in flight still completes, and its
        /// callback then finds the queue empty.
        /// </summary>
        public void Dispose()
        {
            lock (mCommandQueueLock)
            {
                mCommandQueue.Clear();
            }
        }


        public void CommandRequest(AbstractPortalControlCommand portalCommand)
        {
            lock (mCommandQueueLock)
            {
                if (mCommandInFlight)
                {
                    Log.Write(Log.Type.Error, $"Got request to send {portalCommand.PortalCommand} to control board while waiting for previous command response ... queue the command");
                    // Queued commands keep their arrival order until PrioritizeCommandQueue
                    // reorders them.
                    mCommandQueue.Enqueue(portalCommand);
                    return;
                }
                else
                {
                    if (portalCommand?.PortalCommand.LogCommandSend() == true)
                    {
                        Log.Write($"Sending {portalCommand.PortalCommand}");
                    }
                    mCommandInFlight = true;
                }
            }
            // Start is called outside the lock, so other threads can queue requests while this
            // command is being sent.
            portalCommand.Start(mPortalHardware, r => OnPortalCommandFinished(r, portalCommand));
        }

        private void OnPortalCommandFinished(ConditionInfo result, AbstractPortalControlCommand command)
        {
            lock (mCommandQueueLock)
            {
                if (result.Condition != ConditionCodes.Success)
                {
                    Log.Write(result.DevInfo());
                }
                else if(command != null && command.PortalCommand.LogCommandSend())
                {
                    Log.Write($"Success: {command.PortalCommand}");
                }

                // The sleep holds the lock, so it delays the next command and also blocks
                // concurrent CommandRequest callers for 100 ms.
                System.Threading.Thread.Sleep(100);
                mCommandInFlight = false;
                if (mCommandQueue.Count != 0)
                {
                    if (mCommandQueue.Count > 1)
                    {
                        mCommandQueue = PrioritizeCommandQueue(mCommandQueue);
                    }
                    // CommandRequest is re-entered while this thread still holds the lock. C#
                    // locks are reentrant, and the in-flight flag is already false, so the
                    // dequeued command is sent immediately.
                    CommandRequest(mCommandQueue.Dequeue());
                }
            }
        }

        /// <summary>
        /// Keeps only the last queued command of each kind OpenDoorLock, SetLcdText and
        /// GetSwitchStates, in that order, and drops every other command. Example: [GetSwitchStates
        /// A, SetLcdText B, GetSwitchStates C, OpenDoorLock D] becomes [D, B, C].
        /// </summary>
        internal static Queue<AbstractPortalControlCommand> PrioritizeCommandQueue(Queue<AbstractPortalControlCommand> commandQueue)
        {
            AbstractPortalControlCommand openLock = null;
            AbstractPortalControlCommand getSwitchStates = null;
            AbstractPortalControlCommand setLcdText = null;

            // Iterates over a list copy, so the original queue is read but never modified.
            foreach (var command in new List<AbstractPortalControlCommand>(commandQueue))
            {
                switch (command.PortalCommand)
                {
                    case PortalHighLevelCommands.OpenDoorLock:
                        openLock = command;
                        break;

                    case PortalHighLevelCommands.GetSwitchStates:
                        getSwitchStates = command;
                        break;

                    case PortalHighLevelCommands.SetLcdText:
                        setLcdText = command;
                        break;
                }
            }
            var result = new Queue<AbstractPortalControlCommand>();
            if (openLock != null)
            {
                result.Enqueue(openLock);
            }
            if (setLcdText != null)
            {
                result.Enqueue(setLcdText);
            }
            if (getSwitchStates != null)
            {
                result.Enqueue(getSwitchStates);
            }
            return result;
        }
    }
}
