/*
 * Reads and writes any XmlSerializer-compatible type to a file. The using blocks close the file
 * even when serialization throws.
 */
using System.IO;
using System.Xml.Serialization;

namespace LidarWare.Tools
{
    /// <summary>
    /// XML 配置文件读写
    /// </summary>
    public static class Serializer
    {
        public static T FromXMLFile<T>(string fileName)
        {
            using (FileStream fs = File.OpenRead(fileName))
            {
                // A missing file throws FileNotFoundException; XML that does not match T throws
                // InvalidOperationException.
                return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
            }
        }

        public static void ToXMLFile<T>(T obj, string fileName)
        {
            // File.Create truncates any existing file before writing.
            using (FileStream fs = File.Create(fileName))
            {
                new XmlSerializer(typeof(T)).Serialize(fs, obj);
            }
        }
    }
}
