/*
 * Converts ImpinjReaderSettings to and from compact single-line JSON with Newtonsoft.Json. Because
 * ReaderSearchMode and Session are ignored by JSON, only AntennaSettings survives a round trip.
 */
using Impinj.OctaneSdk;
using Newtonsoft.Json;

namespace ToolControlDevice.Hardware.RfidReaders.ImpinjRfidReader
{
    public static class ImpinjReaderSettingsSerializer
    {
        /// <summary>
        /// The JSON literal "null" deserializes to a null result, not to an empty settings object.
        /// </summary>
        public static ImpinjReaderSettings DeserializeFromString(string serializedString)
        {
            ImpinjReaderSettings config = JsonConvert.DeserializeObject<ImpinjReaderSettings>(serializedString);
            return config;
        }

        public static string SerializeToString(ImpinjReaderSettings settings)
        {
            string serializedString = JsonConvert.SerializeObject(settings, Formatting.None);
            return serializedString;
        }
    }
}
