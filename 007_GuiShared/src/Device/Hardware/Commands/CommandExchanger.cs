/*
 * Links two in-process endpoints back to back: CommandExchangePair creates a left and a right
 * CommandExchanger and makes each the other's partner, and CommandSend on one raises
 * MessageReceived on the other with the same command and data. Connection is signalled once both
 * sides have called StartConnecting. When the second side opens, its PartnerConnected call makes
 * the first side raise ConnectionChangedEvent, and the second side then raises its own.
 */
using System;
using Common;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Commands
{
    //============================================================
    //    CommandExchangePair
    //============================================================
    public class CommandExchangePair
    {
        public CommandExchanger LeftSide { get; private set; }
        public CommandExchanger RightSide { get; private set; }

        public CommandExchangePair()
        {
            LeftSide = new CommandExchanger( "left" );
            RightSide = new CommandExchanger( "right" );
            LeftSide.SetPartner( RightSide );
            RightSide.SetPartner( LeftSide );
        }
    }

    //============================================================
    //    CommandExchanger
    //============================================================
    public class CommandExchanger : ICommandExchanger, IHardwareInterface
    {
        public event Action <HardwareCommands, byte[]> MessageReceived;
        public event Action<ICommandExchanger, bool> ConnectionChangedEvent;

        private CommandExchanger mPartner;
        public string Name { get; }
        /// <summary>
        /// True only when this side and its partner have both opened.
        /// </summary>
        public bool Connected => IsOpened && mPartner.IsOpened;
        public bool IsOpened { get; set; }

        public CommandExchanger(string name)
        {
            Name = name;
        }

        public void SetPartner( CommandExchanger partner )
        {
            mPartner = partner;
        }

        public void CommandSend( HardwareCommands command, byte[] data )
        {
          // With no partner set, the message is silently dropped.
          mPartner?.ReceiveMessage( command, data );
        }

        public void ReceiveMessage( HardwareCommands command, byte[] data )
        {
            MessageReceived?.Invoke(command, data);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Trace: left opens first and right only logs "not opened yet"; when right then opens,
        /// left fires its event from PartnerConnected, and right fires its own here.
        /// </summary>
        public void StartConnecting()
        {
            Log.Write( Name + " : start connecting" );
            IsOpened = true;
            mPartner?.PartnerConnected();

            if ( mPartner?.IsOpened == true )
            {
                Log.Write( Name + " : partner is opened, firing connection change event" );
                ConnectionChangedEvent?.Invoke( this, true );
            }
        }

        /// <summary>
        /// Only an already opened side reports the connection, so neither side fires before both
        /// are open.
        /// </summary>
        public void PartnerConnected()
        {
            if ( IsOpened )
            {
                Log.Write( Name + " : partner connected, is opened, firing connection change event" );
                ConnectionChangedEvent?.Invoke( this, true );
            }
            else
            {
                Log.Write( Name + " : partner connected, not opened yet" );
            }
        }
    }
}
