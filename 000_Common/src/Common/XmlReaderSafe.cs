using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Common
{
    /// <summary>
    /// Reads and writes an object as an XML file; the reader takes no DTD and resolves nothing outside the file.
    /// A file that is not there reads as a new object.
    /// </summary>
    public static class XmlReaderSafe
    {
        public static T ReadFromXmlFile<T>(string filePath) where T : new()
        {
            if (!File.Exists(filePath))
            {
                Log.Write($"{filePath} does not exist, using a new {typeof(T).Name}");
                return new T();
            }
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(filePath, settings))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        public static XmlReader GetReader(Stream stream)
        {
            return XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
        }

        public static void WriteToXmlFile<T>(T objectToWrite, string filePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            using (var writer = new StreamWriter(filePath, false))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, objectToWrite);
            }
        }
    }
}
