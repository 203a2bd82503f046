// Stand-in for the platform's serialisation helper: XML text of an object.
using System.IO;
using System.Xml.Serialization;

namespace Xiap.Framework.Utils
{
    public static class SerialisationUtils
    {
        public static string ToXmlString<T>(this T value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }
    }
}
