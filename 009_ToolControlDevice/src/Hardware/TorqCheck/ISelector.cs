/*
 * Picks the next command to send for the current status, while active.
 */
namespace ToolControlDevice.Hardware.TorqCheck;

internal interface ISelector
{
	bool IsActive { get; }
	BaseCommand GetNextCommand(CurrentStatus status);
}
