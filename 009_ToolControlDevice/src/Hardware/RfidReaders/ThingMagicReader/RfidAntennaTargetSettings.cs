/*
 * Which antennas an RFID read targets.
 */
namespace ToolControlDevice.Hardware.RfidReaders.ThingMagicReader
{
	public enum RfidAntennaTargetSettings
	{
		AutoTargetAll,
		Antenna1,
		Antenna2
	}
}
