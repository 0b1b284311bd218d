/*
 * Pushes a foam file for one drawer. It builds a file transfer request tagged as a foam file with
 * the drawer index and serial number, and hands it to the base pusher with the local path.
 */
using GuiShared;
using GuiShared.FileManagement;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlSystem;

namespace ToolControlGUI.OpticalToolBox
{
    public class FoamFilePusher : BaseFilePusher
    {
        public FoamFilePusher(string filePath, int drawer, string serialNumber, IStreamingInfo streamInfo) : base(new WcfFileTransferRequest {Type = FileTypes.FoamFile, TypeIndex = drawer, SerialNumber = serialNumber} , filePath, streamInfo)
        {
        }
    }
}
