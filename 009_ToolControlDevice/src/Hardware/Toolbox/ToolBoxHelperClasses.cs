namespace ToolControlDevice.Hardware.Toolbox
{
}
