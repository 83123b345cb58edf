/*
 * Saves an object of type T as XML at a path, creating missing folders and replacing any existing
 * file. It also reads such a file back as T; both directions use XmlSerializer for the declared
 * type.
 */
using System.IO;
using System.Xml.Serialization;

namespace EvvoMex.Utilities
{
    /// <summary>
    /// Writes and reads objects as XML files.
    /// </summary>
    public static class FileSerializer
    {
        public static void SerializeObject<T>(T value, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (var stream = File.Create(path))
                new XmlSerializer(typeof(T)).Serialize(stream, value);
        }

        public static T DeSerializeObjectFromFile<T>(string path)
        {
            using (var stream = File.OpenRead(path))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }
}
