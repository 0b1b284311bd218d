using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands;

/// <summary>
/// Puts the camera into ROI training for one drawer (numbered from 1), or takes it out again.
/// Payload: drawer number, then mode 0 to enter training or 1 to leave it.
/// </summary>
public class DrawerTrainingStateToggleCommand : AbstractCommandProvider
{
    public DrawerTrainingStateToggleCommand(int drawerNumber, bool enterTraining, System.Action<CommandResults> callback)
        : base(HardwareCommands.TrainDrawerROIs, callback, true, 2000)
    {
        mPayload = new[] { (byte)drawerNumber, enterTraining ? (byte)0 : (byte)1 };
    }
}
