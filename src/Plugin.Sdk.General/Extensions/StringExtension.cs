/*
 * Builds objects of type T from XML or JSON text, using XmlSerializer or Newtonsoft respectively.
 */
using Newtonsoft.Json;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Plugin.Sdk.Extensions
{
    public static class StringExtensions
    {
        public static T GetObjectFromXml<T>(this string source)
            where T : class
        {
            var serializer = new XmlSerializer(typeof(T));

            using var ms = new StringReader(source);
            // The reader ignores DTDs and has no resolver, so DOCTYPE declarations are skipped and
            // no external resources are fetched while deserializing.
            using var xmlReader = XmlReader.Create(ms, new XmlReaderSettings()
            {
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null
            });
            return (T)serializer.Deserialize(xmlReader);
        }

        public static T GetObjectFromJson<T>(this string source)
            where T : class
        {
            return JsonConvert.DeserializeObject<T>(source);
        }
    }
}
