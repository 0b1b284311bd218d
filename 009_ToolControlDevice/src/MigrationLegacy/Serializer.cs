using System.IO;
using System.Xml.Serialization;
using MigrationLegacy.LegacyClasses;

namespace MigrationLegacy
{
    /// <summary>
    /// Reads the data exported from a legacy device. No file of the legacy export format is known,
    /// so the import folder holds the plainest format that does the job: sn.bin with the serial
    /// number as text, and LegacyData.xml with the rest of LegacyData as written by XmlSerializer.
    /// </summary>
    public static class Serializer
    {
        public const string SERIAL_NUMBER_FILE = "sn.bin";
        public const string DATA_FILE = "LegacyData.xml";

        /// <summary>
        /// Both files must be in the folder; a missing or unreadable file throws, which fails the
        /// import before anything is written.
        /// </summary>
        public static LegacyData ReadFromFiles(string directory)
        {
            LegacyData data;
            using (var stream = File.OpenRead(Path.Combine(directory, DATA_FILE)))
            {
                data = (LegacyData)new XmlSerializer(typeof(LegacyData)).Deserialize(stream);
            }

            data.SerialNumber = File.ReadAllText(Path.Combine(directory, SERIAL_NUMBER_FILE)).Trim();
            return data;
        }
    }
}
