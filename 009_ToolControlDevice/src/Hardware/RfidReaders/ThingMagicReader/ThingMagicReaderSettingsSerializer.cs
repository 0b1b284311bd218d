/*
 * Converts RfidConfigSettings to and from single-line JSON with Newtonsoft.Json. TagReader uses it
 * to parse the configured string in SetConfiguration and to report the applied settings in
 * GetConfigurationString.
 */
using Newtonsoft.Json;

namespace ToolControlDevice.Hardware.RfidReaders.ThingMagicReader
{
    public static class ThingMagicReaderSettingsSerializer
    {
        public static RfidConfigSettings DeserializeFromString(string serializedString)
        {
            RfidConfigSettings config = JsonConvert.DeserializeObject<RfidConfigSettings>(serializedString);
            return config;
        }

        public static string SerializeToString(RfidConfigSettings settings)
        {
            string serializedString = JsonConvert.SerializeObject(settings, Formatting.None);
            return serializedString;
        }
    }
}
