/*
 * Command executor for the CBI board, built on AbstractHardwareCommandExecutor. Every message from
 * the socket layer arrives tagged Reserved. Each one is first checked for a door state
 * notification and then passed to the base ProcessResponse, so door events and command replies
 * travel the same path.
 */
using System.Text;
using GuiShared.Device.Hardware.Commands;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.CbiBoard
{
   public class FxCbiBoard : AbstractHardwareCommandExecutor
   {
      /// <summary>
      /// Zero is passed for both retry arguments of the base constructor.
      /// </summary>
      private const int COMMAND_RETRY_ATTEMPTS = 0;
      public DoorStateChangeEventProvider DoorStateChangeEventProvider { get; }

      public FxCbiBoard(HardwareInterface hwInterface) : base(hwInterface, "Fx CBI Board", COMMAND_RETRY_ATTEMPTS, COMMAND_RETRY_ATTEMPTS, false)
      {
         DoorStateChangeEventProvider = new DoorStateChangeEventProvider();
      }

      protected override bool CompleteActiveCommandAtDispose => true;

      public void FlushCommunicationBuffer()
      {
         // This only does something when the interface is a DralaNixSocketInterface, which
         // HardwareInterface is. Otherwise the call does nothing.
         if (mHardwareInterface is DralaNixSocketInterface pi)
         {
            pi.ResetBuffer();
         }
      }

      protected override string PayloadConvertToString(byte[] payload)
      {
         return Encoding.ASCII.GetString(payload);
      }

      protected override void OnHardwareInterfaceMessageReceivedEvent(HardwareCommands command, byte[] payload)
      {
         if (command == HardwareCommands.Reserved)
         {
            // The provider raises an event only for payloads beginning with "<Door", so every
            // other reply goes through here without effect.
            DoorStateChangeEventProvider.CheckResponseForDoorStateChanged(payload);
            // base class has lots of important logic to handle responses, we just do a little preprocessing and then pass the Door events into DoorStateChangeEvents
            base.ProcessResponse(payload, true);
         }
         else
         {
            base.OnHardwareInterfaceMessageReceivedEvent(command, payload);
         }
      }
   }
}
