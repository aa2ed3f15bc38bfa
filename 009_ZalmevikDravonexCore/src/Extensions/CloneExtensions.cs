using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Zalmevik.Dravonex.Core.Extensions
{
    public static class CloneExtensions
    {
        /// <summary>
        /// A deep copy of a [Serializable] object graph (null stays null).
        /// </summary>
        public static T DeepClone<T>(this T value) where T : class
        {
            if (value == null)
                return null;
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, value);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
