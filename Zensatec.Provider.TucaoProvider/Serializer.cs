/*
 * Deserializes XML into T through one XmlSerializer that is built with the instance. Strings are
 * turned into UTF-8 bytes first.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Zensatec.Provider.TucaoProvider
{
    class Serializer<T>
    {
        private readonly XmlSerializer m_serializer = new XmlSerializer(typeof(T));

        public T DeserializeFromStream(Stream stream)
        {
            return (T)m_serializer.Deserialize(stream);
        }

        public T DeserializeFromString(string content)
        {
            // The UTF-8 stream is disposed once deserialization returns or throws.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(content)))
            {
                return DeserializeFromStream(stream);
            }
        }
    }
}
