/*
 * Owns the link to the PC: Init gets an exchanger from the injected factory, subscribes to its
 * connection and message events and starts connecting. Each received command goes to a handler
 * from the command factory on a background task, which parses the data, logs it, then lets the
 * handler reply through CommandSend. Parse failures answer BadData and reply failures answer
 * Unhandled, both as response messages. A lost connection is reported upward and reconnection
 * restarts at once, while Dispose unhooks and releases the exchanger and ReInit rebuilds it.
 */
using System;
using System.Threading.Tasks;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.LockBoardPi.PC_Communication
{
    public class PC_CommunicationManager : IDisposable
    {
        private const string LOG_PREFIX = "PC";
        // delegates for creating handlers
        private readonly Func<HardwareCommands, ICommandHandler> mGetCommandHandler;
        private readonly Func<ICommandExchanger> mGetHardwareInterface;

        /// <summary>
        /// Null before Init and after Dispose, which CommandSend checks before sending.
        /// </summary>
        private ICommandExchanger mHardwareInterface;



        public event Action<bool> ConnectionChangedEvent;

        public PC_CommunicationManager(Func<HardwareCommands, ICommandHandler> getCommandHandler, Func<ICommandExchanger> getHardwareInterface)
        {
            mGetCommandHandler = getCommandHandler;
            mGetHardwareInterface = getHardwareInterface;
        }

        public void Init()
        {
            DisplayLogHelper.Add(LOG_PREFIX, "Listening");
            mHardwareInterface = mGetHardwareInterface.Invoke();
            mHardwareInterface.ConnectionChangedEvent += OnConnectionChangedEvent;
            mHardwareInterface.MessageReceived += OnMessageReceived;
            mHardwareInterface.StartConnecting();
        }

        public void Dispose()
        {
            DisplayLogHelper.Add(LOG_PREFIX, "Disposing");
            if (mHardwareInterface != null)
            {
                mHardwareInterface.ConnectionChangedEvent -= OnConnectionChangedEvent;
                mHardwareInterface.MessageReceived -= OnMessageReceived;
                mHardwareInterface.Dispose();
                mHardwareInterface = null;
            }
        }

        public void ReInit()
        {
            // Dispose runs first so the old exchanger is unhooked and released before a new one is
            // created and subscribed.
            Dispose();
            Init();
        }


        private void OnConnectionChangedEvent(ICommandExchanger exchanger, bool isConnected)
        {
            DisplayLogHelper.Add(LOG_PREFIX, isConnected ? "Connected" : "Disconnected");
            ConnectionChangedEvent?.Invoke(isConnected);

            // Reconnection restarts on the same exchanger that raised the event, with no delay or
            // retry limit in this code.
            if (isConnected == false)
            {
                exchanger.StartConnecting();
            }
        }

        private void OnMessageReceived(HardwareCommands command, byte[] data)
        {
            Task.Run(()  => // Use task to run handler task so that I can run the prepare put before the binary write (otherwise PC times out before prepare return arrives)
 {
     var handler = mGetCommandHandler(command);
     try
     {
         handler.ProcessData(data);
         DisplayLogHelper.Add(LOG_PREFIX, command, handler.LogData(), data);
     }
     catch (Exception ex)
     {
         DisplayLogHelper.Add(LOG_PREFIX, ex.Message);
         // If ProcessData throws, Respond is skipped and only this BadData response goes out.
         ResponseSend(HardwareResponseCodes.BadData);
         return;
     }

     try
     {
         handler.Respond(CommandSend);
     }
     catch (Exception ex)
     {
         DisplayLogHelper.Add(LOG_PREFIX, ex.Message);
         ResponseSend(HardwareResponseCodes.Unhandled);
     }

 });
        }


        private void ResponseSend(HardwareResponseCodes code, byte[] data = null)
        {
            new ResponseHandler(code, data).Respond(CommandSend);
        }

        private void CommandSend(HardwareCommands command, byte[] data, string logData)
        {
            // Messages are dropped without notice when there is no exchanger or it is not
            // connected.
            if (mHardwareInterface?.Connected ?? false)
            {
                mHardwareInterface.CommandSend(command, data);

                // Battery status responses are still sent, just not logged.
                if (command != HardwareCommands.BatteryControlStatusResponse)
                {
                    DisplayLogHelper.Add(LOG_PREFIX, command, logData, data, true);
                }
            }
        }

        public void CommandSend(HardwareCommands command, byte[] data)
        {
            CommandSend(command, data, string.Empty);
        }
    }
}
