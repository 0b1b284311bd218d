/*
 * Which value a reader test's touch screen entry sets.
 */
namespace ToolControlDevice.Hardware.RfidReaders
{
	public enum ReaderTestTouchScreenEntryModes
	{
		ScanTime,
		IdleTime,
		TotalScansRequested
	}
}
