/*
 * Finds the serial port a control board answers on. Start runs in a background task. It asks the
 * subclass to build a command executor for every port name and sends each one a test command.
 * Every reply comes back through OnHardwareTestCommandResponse under a lock. The first success
 * keeps that board and disposes the others. A port is dropped after its second failed reply, and
 * the search fails once none remain. FinishProcess ends every path: it reports status, runs
 * OnInitSuccess on success, disposes the board on failure and hands the result to the callback
 * given to Start.
 */
using Common;
using GuiShared;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware
{
    public abstract class AbstractComPortDeviceInitializer : IHardwareInitializer
    {
        /// <summary>
        /// One candidate port: the executor built for it, and whether its last test command failed,
        /// which decides between a retry and dropping the port.
        /// </summary>
        public class PortSearchInfo
        {
            public IHardwareCommandExecuter Board;
            public bool LastCommandFailed;
            public string PortName;
        }
        public event Action<string> StatusUpdated;

        /// <summary>
        /// Set when a port answers Success, so later replies from other ports are only logged.
        /// </summary>
        protected bool mPortSearchComplete;
        /// <summary>
        /// Candidates still in play; entries are removed after a second failure, and the list is
        /// emptied once one port succeeds.
        /// </summary>
        protected readonly List<PortSearchInfo> mPortSearchList = new List<PortSearchInfo>();
        /// <summary>
        /// Serializes the handling of test replies, so the completion flag and the candidate list
        /// are changed by one reply at a time.
        /// </summary>
        readonly object mPortSearchLock = new object();
        Action<ConditionInfo> mCallback;

        /// <summary>
        /// Holds the board that answered; FinishProcess disposes and clears it on a failed result.
        /// </summary>
        protected IHardwareCommandExecuter mControlBoard;

        protected abstract AbstractHardwareCommandExecutor ConstructHardware(string portName);

        protected abstract void OnInitSuccess();

        protected abstract ConditionLocations StartLocation { get; }

        protected abstract ConditionLocations TestResponseLocation { get; }

        public void Start(Action<ConditionInfo> callback)
        {
            ErrorHandlerFactory.BackgroundTaskWithErrorCallback(StartLocation, FinishProcess, () =>
            {
                // Stored before any FinishProcess call below, because FinishProcess reports
                // through mCallback.
                mCallback = callback;

                StatusUpdated?.Invoke(GUIStrings.Initializing + ": " + GUIStrings.ControlBoard);

                var ports = GetListOfPortsToTry().ToList();
                if (ports.Count == 0)
                {
                    // An empty port list fails at once with NoControlBoards, without building any
                    // hardware.
                    FinishProcess(new ConditionInfo(ConditionCodes.NoControlBoards, StartLocation, "no ports available"));
                    return;
                }

                Log.Write("Available serial ports: " + string.Join(", ", ports));

                foreach (var portName in ports)
                {
                    // A port whose executor cannot be built is logged and skipped, so the
                    // remaining ports are still tried.
                    try
                    {
                        Log.Write("Constructing hardware for serial port " + portName);
                        var info = new PortSearchInfo
                        {
                            PortName = portName,
                            Board = ConstructHardware(portName),
                        };
                        mPortSearchList.Add(info);
                    }
                    catch (Exception exc)
                    {
                        Log.Write("Could not connect to port " + portName + ": " + exc.Message);
                    }
                }

                // Reached when every port failed construction.
                if (mPortSearchList.Count == 0)
                {
                    //no more ports to try
                    FinishProcess(new ConditionInfo(ConditionCodes.NoControlBoards, StartLocation, "could not open port"));
                    return;
                }

                // Iterates a copy because replies can remove entries from mPortSearchList while
                // commands are still being sent, and changing the live list during a foreach would
                // throw.
                foreach (var info in mPortSearchList.ToList())
                {
                    Log.Write("Sending initial hardware command to port " + info.PortName);

                    SendHardwareTestCommand(info, OnHardwareTestCommandResponse);
                }
            });
        }

        /// <summary>
        /// Subclasses send the test command on boardInfo.Board and report the result code with the
        /// same PortSearchInfo through the callback.
        /// </summary>
        protected abstract void SendHardwareTestCommand(PortSearchInfo boardInfo, Action<ConditionCodes, PortSearchInfo> callback);

        /// <summary>
        /// Defaults to every serial port name on the machine; subclasses may narrow or replace the
        /// list.
        /// </summary>
        protected virtual IEnumerable<string> GetListOfPortsToTry()
        {
            return SerialPort.GetPortNames();
        }

        private void OnHardwareTestCommandResponse(ConditionCodes result, PortSearchInfo boardInfo)
        {
            lock (mPortSearchLock)
            {
                // After a success the other boards have been disposed, so late replies are only
                // logged.
                if (mPortSearchComplete)
                {
                    Log.Write(string.Format("Post serial port completion response of {0} from {1}", result, boardInfo.PortName));
                    return;
                }

                if (result == ConditionCodes.Success)
                {
                    //found it!
                    HandleSuccessfulResponse(boardInfo);
                    return;
                }

                //we send one initial command, just to wake the device up.
                //However, on some PCs, it takes a few ms for the USB bus to be ready.
                //So, we try again if this is the first failure on a port.
                if (boardInfo.LastCommandFailed)
                {
                    //2nd failure
                    Log.Write(string.Format("2nd Response of {0} from {1}", result, boardInfo.PortName));

                    // On the second failure the board is disposed and the port dropped. With ports
                    // A and B, if A fails twice while B is still pending, nothing finishes until B
                    // succeeds or also fails twice.
                    boardInfo.Board.Dispose();
                    boardInfo.Board = null;

                    mPortSearchList.Remove(boardInfo);
                    if (mPortSearchList.Count == 0)
                    {
                        //none left
                        FinishProcess(new ConditionInfo(result, TestResponseLocation, "no response"));
                    }
                }
                else
                {
                    Log.Write(string.Format("Response of {0} from {1}, retrying hardware command", result, boardInfo.PortName));
                    // First failure: mark the port and resend once.
                    boardInfo.LastCommandFailed = true;
                    SendHardwareTestCommand(boardInfo, OnHardwareTestCommandResponse);
                }
            }
        }

        protected virtual void HandleSuccessfulResponse(PortSearchInfo boardInfo)
        {
            // Set before the other boards are disposed, so replies that arrive afterwards are
            // ignored.
            mPortSearchComplete = true;

            mControlBoard = boardInfo.Board;
            // Removed before the disposal loop so the chosen board is not disposed with the rest.
            mPortSearchList.Remove(boardInfo);

            Log.Write("Got response on port " + boardInfo.PortName);
            foreach (var info in mPortSearchList)
            {
                try
                {
                    // A failing Dispose is only logged, so cleanup of the remaining ports and the
                    // success report still go ahead.
                    info.Board.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
                info.Board = null;
            }
            mPortSearchList.Clear();
            FinishProcess(new ConditionInfo(ConditionCodes.Success, TestResponseLocation, null));
        }

        protected void FinishProcess(ConditionInfo result)
        {
            // Any details already on the result are replaced by GetResultDetailsString, which
            // returns null unless overridden.
            result.Details = GetResultDetailsString();

            if (result.Condition == ConditionCodes.Success)
            {
                OnInitSuccess();

                StatusUpdated?.Invoke(GUIStrings.Initializing + ": " + GUIStrings.ControlBoard + " " + GUIStrings.Complete);
            }
            else
            {
                Log.Write(Log.Type.Error, result.DevInfo());

                StatusUpdated?.Invoke(GUIStrings.Initializing + ": " + GUIStrings.ControlBoard + " " + GUIStrings.Failed + "\n" + result.DevInfo());

                if (mControlBoard != null)
                {
                    // The finally clears the field even when Dispose throws.
                    try
                    {
                        mControlBoard.Dispose();
                    }
                    finally
                    {
                        mControlBoard = null;
                    }
                }
            }

            mCallback?.Invoke(result);
        }

        protected virtual string GetResultDetailsString()
        {
            return null;
        }
    }
}
