using System;
using System.Collections.Generic;
using Common;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Commands
{
    //============================================================
    //    AbstractHardwareCommandExecutor
    //============================================================
    /// <summary>
    /// Command executor for a board speaking HardwareCommands. Unsolicited messages go to the
    /// message handlers created through CreateMessageHandler, in creation order; a message no
    /// handler takes is the reply to the active command.
    /// </summary>
    public abstract class AbstractHardwareCommandExecutor : AbstractCommandExecutor<HardwareCommands>, IHardwareCommandExecuter
    {
        private readonly List<IHardwareMessageHandler> mMessageHandlers = new List<IHardwareMessageHandler>();
        private readonly object mMessageHandlersLock = new object();

        // ============================================================
        protected AbstractHardwareCommandExecutor( IHardwareInterface hwInterface, string deviceName, int commandRetryAttempts = 1, int deviceId = 0, bool suppressQueuedLogs = false )
            : base( hwInterface, deviceName, commandRetryAttempts, deviceId, suppressQueuedLogs )
        {
        }

        // ============================================================
        /// <summary>
        /// Creates a handler and adds it to the ones offered every incoming message.
        /// </summary>
        protected T CreateMessageHandler<T>( Func<T> create ) where T : IHardwareMessageHandler
        {
            T handler = create();
            lock( mMessageHandlersLock )
            {
                mMessageHandlers.Add( handler );
            }
            return handler;
        }

        // ============================================================
        protected override void OnHardwareInterfaceMessageReceivedEvent( HardwareCommands command, byte[] payload )
        {
            IHardwareMessageHandler[] handlers;
            lock( mMessageHandlersLock )
            {
                handlers = mMessageHandlers.ToArray();
            }

            if( command == HardwareCommands.ReportErrorState )
            {
                // The error code is the first payload byte.
                var error = ( payload != null && payload.Length > 0 ) ? (ReportErrorStateErrors)payload[ 0 ] : ReportErrorStateErrors.Reserved;
                foreach( var handler in handlers )
                {
                    if( handler.ReportErrorStateHandler( error ) )
                    {
                        return;
                    }
                }
                Log.Write( Log.Type.Warning, $"{mDeviceName} unhandled error state {error} (payload {payload?.ToHexString()})" );
                return;
            }

            foreach( var handler in handlers )
            {
                if( handler.HardwareMessageHandler( command, payload ) )
                {
                    return;
                }
            }

            ProcessResponse( payload );
        }

        // ============================================================
        public override void Dispose()
        {
            lock( mMessageHandlersLock )
            {
                mMessageHandlers.Clear();
            }

            base.Dispose();
        }
    }
}
