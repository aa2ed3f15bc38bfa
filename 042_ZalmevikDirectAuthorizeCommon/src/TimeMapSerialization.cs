using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// TimeMap on the wire: its map bytes (null for no map)
    /// </summary>
    public static class TimeMapSerialization
    {
        public static void Write(this SimpleBinaryWriter writer, TimeMap timeMap)
        {
            writer.Write(timeMap == null ? null : timeMap.MapBytes);
        }

        public static TimeMap ReadTimeMap(this SimpleBinaryReader reader)
        {
            byte[] bytes = reader.ReadByteArray();
            return bytes == null ? null : new TimeMap(bytes);
        }
    }
}
