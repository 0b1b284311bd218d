/*
 * Builds the 16-byte payload for the audit image options: fourteen identical resolution bytes
 * followed by one byte for each of two storage flags.
 */
using System;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Commands
{
    public class SetAuditImageOptionsCommand : AbstractCommandProvider
    {
        public SetAuditImageOptionsCommand(ImageStorageOptions imageOptions, bool isFullResolution = false, Action<CommandResults> callback = null) : 
            base(HardwareCommands.SetAuditImageOptions, callback, true, 4000)
        {
            mPayload = new byte[16];
            int index = 0;

            // All fourteen bytes are 0x00 for full resolution and 0x01 otherwise.
            for (int i = 0; i < 14; ++i)
            {
                mPayload[index++] = (byte) (isFullResolution ? 0x00 : 0x01);
            }
            
            // Byte 14 reflects WriteRoisToPng and byte 15 UploadFullResImageToAuditServer; no
            // other flags in the options are sent.
            mPayload[index++] = (byte) (imageOptions.HasFlag(ImageStorageOptions.WriteRoisToPng) ? 0x01 : 0x00);
            mPayload[index++] = (byte) (imageOptions.HasFlag(ImageStorageOptions.UploadFullResImageToAuditServer) ? 0x01 : 0x00);
        }
    }
}
