/*
 * Converts objects to and from UTF-8 JSON bytes with Json.NET, with type-name handling turned off.
 */
using System.Text;
using Newtonsoft.Json;

namespace CA.Core.Udp.Private
{
    internal static class Serializer
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None
        };

        internal static T To<T>(byte[] bytes)
        {
            var text = Encoding.UTF8.GetString(bytes);
            var obj = JsonConvert.DeserializeObject<T>(text, Settings);
            // A null result fails this test, so default(T) is returned instead.
            if (obj is T)
            {
                return obj;
            }

            return default(T);
        }

        internal static byte[] ToBytes<T>(T obj)
        {
            var text = JsonConvert.SerializeObject(obj, Settings);
            return Encoding.UTF8.GetBytes(text);
        }
    }
}
