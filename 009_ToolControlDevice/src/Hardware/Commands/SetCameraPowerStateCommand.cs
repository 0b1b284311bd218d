/*
 * Builds the two-byte payload for the camera power command: the first byte is the On or Off mode,
 * and the second names either one target camera or the all-cameras value. The per-camera
 * constructor runs its slot through MapCameraNumberToPowerCommand, which renumbers slots into the
 * logic board's own order. The other two constructors always address every camera.
 */
using System;
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands;

public class SetCameraPowerStateCommand : AbstractCommandProvider
{
    /// <summary>
    /// The mapping throws NotSupportedException for any configuration other than six or four
    /// cameras, so an unsupported setup fails here in the constructor.
    /// </summary>
    public SetCameraPowerStateCommand(CameraSystemConfigurations systemConfiguration, CameraHardwareSlots camSlot, bool isOn,
        System.Action<CommandResults> callback)
        : base(HardwareCommands.SetCameraPowerState, callback, true, 2000)
    {
        mPayload = new[]
        {
            isOn ? (byte)SetCameraPowerStateDataFields.SetCameraPowerStateMode.On : (byte)SetCameraPowerStateDataFields.SetCameraPowerStateMode.Off,
            MapCameraNumberToPowerCommand(camSlot, systemConfiguration)
        };
    }

    public SetCameraPowerStateCommand(bool isOn, System.Action<CommandResults> callback)
     : base(HardwareCommands.SetCameraPowerState, callback, true, 2000)
    {
        mPayload = new[]
        {
            isOn ? (byte)SetCameraPowerStateDataFields.SetCameraPowerStateMode.On : (byte)SetCameraPowerStateDataFields.SetCameraPowerStateMode.Off,
            (byte)SetCameraPowerStateDataFields.APPLY_TO_ALL_CAMERAS
        };
    }

    /// <summary>
    /// Unlike the bool constructor, the caller passes the mode value itself, and it is cast to a
    /// byte unchanged.
    /// </summary>
    public SetCameraPowerStateCommand(SetCameraPowerStateDataFields.SetCameraPowerStateMode mode, System.Action<CommandResults> callback)
     : base(HardwareCommands.SetCameraPowerState, callback, true, 2000)
    {
        mPayload = new[]
        {
            (byte)mode, //sets camera on or off single camera to N or sets all cameras
            (byte)SetCameraPowerStateDataFields.APPLY_TO_ALL_CAMERAS
        };
    }

    private byte MapCameraNumberToPowerCommand(CameraHardwareSlots camSlot, CameraSystemConfigurations cameraConfiguration)
    {
        CameraHardwareSlots mappingForFantomxLogicBoard;
        if (cameraConfiguration == CameraSystemConfigurations.SixCameraSystem)
        {
            // Six-camera systems shift each slot down by one and wrap Master round to Caboose. For
            // example, Camera3 is sent as the byte value of Camera2, and Master as the value of
            // Caboose.
            mappingForFantomxLogicBoard = camSlot switch
            {
                CameraHardwareSlots.Master => CameraHardwareSlots.Caboose,
                CameraHardwareSlots.Camera2 => CameraHardwareSlots.Master,
                CameraHardwareSlots.Camera3 => CameraHardwareSlots.Camera2,
                CameraHardwareSlots.Camera4 => CameraHardwareSlots.Camera3,
                CameraHardwareSlots.Camera5 => CameraHardwareSlots.Camera4,
                CameraHardwareSlots.Caboose => CameraHardwareSlots.Camera5,
                _ => throw new NotSupportedException($"CameraHardwareSlot {camSlot} not defined"),
            };
        }
        else if (cameraConfiguration == CameraSystemConfigurations.FourCameraSystem)
        {
            // Four-camera systems keep every slot except Caboose, which is sent as Camera4.
            mappingForFantomxLogicBoard = camSlot == CameraHardwareSlots.Caboose ? CameraHardwareSlots.Camera4 : camSlot;
        }
        else
        {
            throw new NotSupportedException($"CameraConfiguration {cameraConfiguration} not supported");
        }

        return (byte)mappingForFantomxLogicBoard;
    }
}
