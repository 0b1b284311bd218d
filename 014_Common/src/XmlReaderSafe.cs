using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Common
{
    /// <summary>
    /// Reads XML with DTD processing and external resolution turned off, so that a file cannot
    /// pull in entities or other files; writes objects as XML files.
    /// </summary>
    public static class XmlReaderSafe
    {
        public static XmlReader GetReader(Stream stream)
        {
            return XmlReader.Create(stream, new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null
            });
        }

        /// <summary>
        /// Deserializes the file at <paramref name="filePath"/> with the XmlSerializer.
        /// </summary>
        public static T ReadFromXmlFile<T>(this string filePath)
        {
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var reader = GetReader(stream))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// Serializes <paramref name="item"/> into the file at <paramref name="filePath"/>,
        /// replacing it.
        /// </summary>
        public static void WriteToXmlFile<T>(T item, string filePath)
        {
            using (var writer = new StreamWriter(filePath, false))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, item);
            }
        }
    }
}
