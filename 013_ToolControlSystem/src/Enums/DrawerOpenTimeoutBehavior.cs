/*
 * Choices for what happens when a drawer stays open past its timeout.
 */
namespace ToolControlSystem.Enums
{
	public enum DrawerOpenTimeoutBehavior
	{
		/// <summary>
		/// Zero, the default, turns it off.
		/// </summary>
		Disabled = 0,
		AudioWarning = 1,
		AutoLock = 2,
	}
}
