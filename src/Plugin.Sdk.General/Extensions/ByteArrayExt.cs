/*
 * Round-trips objects through UTF-8 JSON with Newtonsoft. ToBytes returns null for a null object.
 * FromBytes returns default(T) for a null or empty array instead of parsing it.
 */
using Newtonsoft.Json;
using System.Text;

namespace Plugin.Sdk.Extensions
{
    public static class ByteConverter
    {
        public static byte[] ToBytes<T>(this T obj)
        {
            if (obj == null)
            {
                return null;
            }

            var json = JsonConvert.SerializeObject(obj);

            return Encoding.UTF8.GetBytes(json);
        }

        public static T FromBytes<T>(this byte[] bytes)
        {
            return bytes == null || bytes.Length == 0 ? default : JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes));
        }
    }
}
