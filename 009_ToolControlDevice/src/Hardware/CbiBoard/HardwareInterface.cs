/*
 * Joins the CR-framed socket of DralaNixSocketInterface to the IHardwareInterface contract that
 * FxCbiBoard's base expects. It adds no behaviour of its own.
 */
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.CbiBoard
{
   public class HardwareInterface : DralaNixSocketInterface, IHardwareInterface
   {
      public HardwareInterface(string ipAddress) : base(ipAddress)
      {      
      }
   }
}
