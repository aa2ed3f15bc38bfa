// Zalmevik.Garratia (070) helpers that 031 calls and 070 does not hold yet.
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// JSON text of [DataContract] objects.
    /// </summary>
    public static class JSONHelper
    {
        public static string SimpleSerialize<T>(T value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T SimpleDeserialize<T>(string json)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}
