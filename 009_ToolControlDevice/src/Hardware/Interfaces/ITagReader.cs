/*
 * RFID tag reader. ReadTags scans for the given milliseconds, its configuration is moved as a
 * serialized string through SetConfiguration and GetConfigurationString, and single GP output
 * ports can be switched on or off.
 */
using System;
using ToolControlDevice.Hardware.RfidReaders;

namespace ToolControlDevice.Hardware.Interfaces
{
	public interface ITagReader : IDisposable
	{
		string Model { get; }

		RfidReadSet ReadTags(int millisecToRead);
		string GetReaderInfo();
		void ConfigureRegion();
		void SetConfiguration(string serializedConfigString);
		string GetConfigurationString();
		int MilliSecsToScan {get;set;} 
		void SetGpOutput(int portNumber, bool state);
	}
}
