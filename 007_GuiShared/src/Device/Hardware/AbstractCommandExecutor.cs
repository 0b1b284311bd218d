using System;
using System.Collections.Generic;
using Common;

using GuiShared.Device.Hardware.Interfaces;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware
{
    /// <summary>
    /// Allows one outstanding command per device; later commands wait in a FIFO queue until the
    /// active one finishes or its retries run out.
    /// </summary>
    public abstract class AbstractCommandExecutor<TCmd>
    {
        public           int                                     DeviceId { get;}
        public event     Action                                  ConnectionLostEvent;

        protected IHwCommInterface<TCmd>                         mHardwareInterface;
        private   IGenericCommandProvider<TCmd>                  mActiveCommandProvider;

        readonly  Queue<IGenericCommandProvider<TCmd>>       mCommandQueue     = new Queue<IGenericCommandProvider<TCmd>>();
        readonly  object                                     mCommandQueueLock = new object();
        protected readonly string                                mDeviceName;

        private CommunicationRetryer mRetryMonitor;
      

        protected AbstractCommandExecutor(IHwCommInterface<TCmd> hardwareInterface, string deviceName, int commandRetryAttempts, int deviceId = 0, bool suppressQueuedLogs = false)
        {
            mDeviceName       = deviceName;
            DeviceId          = deviceId;
            mHardwareInterface = hardwareInterface;

            mHardwareInterface.ConnectionChangedEvent += OnHardwareInterfaceConnectionChangedEvent;
            mHardwareInterface.MessageReceived        += OnHardwareInterfaceMessageReceivedEvent;

            mRetryMonitor = new CommunicationRetryer(commandRetryAttempts, suppressQueuedLogs,  deviceName);
        }

        public virtual void Dispose()
        {
            if (mHardwareInterface != null)
            {
                mHardwareInterface.ConnectionChangedEvent -= OnHardwareInterfaceConnectionChangedEvent;
                mHardwareInterface.MessageReceived        -= OnHardwareInterfaceMessageReceivedEvent;
                mHardwareInterface.Dispose();

                mHardwareInterface = null;
            }

            mCommandQueue.Clear();

            // Either way the queue is already empty, so completing the active command here cannot
            // start another one.
            if (CompleteActiveCommandAtDispose)
            {
                CompleteCommandProvider();
            }
            else
            {
                mActiveCommandProvider = null;
            }

            if (mRetryMonitor != null)
            {
                mRetryMonitor.Dispose();
                mRetryMonitor = null;
            }
        }

        /// <summary>
        /// Override this to return true if your subclass wants to clear the current command at dispose.
        /// Used by things like loading stack lift + ascent, where the stack lift needs to finish moving
        /// before the load / ascent is allowed to finish.
        /// </summary>
        protected virtual bool CompleteActiveCommandAtDispose => false;

        /// <summary>
        /// Sends the command given by the command provider to the device only if there aren't any other
        /// commands being exchanged with the device. If a command is outstanding for the device, this
        /// command is added to the queue for this device and will be sent after the current command's
        /// response is received.
        /// </summary>
        /// <param name="provider">Command provider for the command to exchange with the device</param>
        public void SendCommandToDevice(IGenericCommandProvider<TCmd> provider)
        {
            lock(mCommandQueueLock)
            {
                // A non-null active provider means a response is still pending, so this command
                // waits its turn.
                if (mActiveCommandProvider != null)
                {
                    Log.Write(Log.Type.Warning, $"Got request send command {provider.GetHardwareCommand()} to device {mDeviceName} while waiting for previous command response ... queue the command");
                    mCommandQueue.Enqueue(provider);
                    return;
                }
                mActiveCommandProvider = provider;
                mActiveCommandProvider.DeviceID = mDeviceName;
            }

            // Sent outside the lock; the retryer has its own queue if it is still busy.
            SendCommandToDevice(provider.GetHardwareCommand(), provider.GetCommandPayload(), provider.TimeoutMillisecs);
        }

        private void SendCommandToDevice(TCmd command, byte[] payload, int timeoutMillisecs)
        {
            IGenericCommandProvider<TCmd> sent = mActiveCommandProvider;
            mRetryMonitor.SendCommandWithRetry(() => mHardwareInterface.CommandSend(command, payload), () => OnRetryMonitorFailed(sent), timeoutMillisecs, command.ToString());
        }

        private void OnRetryMonitorFailed(IGenericCommandProvider<TCmd> provider)
        {
            Log.Write(Log.Type.Error, "Retry monitor failed");
            CompleteCommandProvider(provider);
        }

        private void CompleteCommandProvider()
        {
            CompleteCommandProvider(mActiveCommandProvider);
        }

        private void CompleteCommandProvider(IGenericCommandProvider<TCmd> expected)
        {
            // Finished is called on a background task so provider code cannot block the queue lock.
            lock (mCommandQueueLock)
            {
                // Only the provider that is still active may be completed; a later one is left alone.
                if (expected != mActiveCommandProvider)
                {
                    return;
                }
                IGenericCommandProvider<TCmd> temp = mActiveCommandProvider;
                mActiveCommandProvider = null;
                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() => temp?.Finished());

                if(mCommandQueue.Count != 0)
                {
                    // Starting the next command inside the lock keeps a concurrent send from
                    // jumping ahead of the queue.
                    SendCommandToDevice(mCommandQueue.Dequeue());
                }
            }
        }

        /// <summary>
        /// called by a sub class when it gets a command response back and wants to pass it along to the command handler.
        /// </summary>
        protected IGenericCommandProvider<TCmd> ProcessResponse(byte[] payload, bool restartTimerOnIncomplete = false)
        {
            var provider = mActiveCommandProvider;

            if (mActiveCommandProvider != null)
            {
                // False means the response is partial; the command stays active, and the timeout
                // is only refreshed when the caller asks.
                if (mActiveCommandProvider.ProcessResponse(payload))
                {
                    mRetryMonitor.CommandWasSuccessful();

                    CompleteCommandProvider(provider);
                }
                else if (restartTimerOnIncomplete)
                {
                    mRetryMonitor.RefreshTimeoutTimer(mActiveCommandProvider.TimeoutMillisecs);
                }
            }
            else
            {
                Log.Write(Log.Type.Warning, "Unexpected response received: " + PayloadConvertToString(payload));
            }

            return provider;
        }

        protected virtual string PayloadConvertToString(byte[] payload)
        {
            return payload.ToHexString();
        }

        protected virtual void OnHardwareInterfaceConnectionChangedEvent(object sender, bool isConnected)
        {
            Log.Write($"{mDeviceName} Connection status is {isConnected}");

            if (!isConnected)
            {
                ConnectionLostEvent?.Invoke();
            }
        }

        protected abstract void OnHardwareInterfaceMessageReceivedEvent(TCmd command, byte[] payload);
    }
}
