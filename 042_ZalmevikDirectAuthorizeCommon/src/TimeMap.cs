using System;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Weekly allowed-hours map of 21 bytes, one bit for each of the 168 hours in a week.
    /// </summary>
    public class TimeMap
    {
        /// <summary>
        /// 21 bytes times 8 bits gives 168 = 7 days times 24 hours.
        /// </summary>
        const int MapLength = 21;

        public byte[] MapBytes
        {
            get;
            private set;
        }

        private readonly String m_mapBytesString;
        
        public TimeMap(String mapBytesString)
        {
            if (String.IsNullOrEmpty(mapBytesString))
            {
                throw new ArgumentException("Argument may not be null or empty", "mapBytesString");
            }
            // The mapBytes string should consist of 21 bytes in Hex form, each occupying 2 bytes, formatted as:
            //      <Byte0><Byte1><Byte2><Byte3>....<Byte20>
            if (mapBytesString.Length != 42)
            {
                // A valid string is exactly 42 hex digits, two per byte.
                throw new Exception(SafeFormat.Format("Invalid time map string '{0}'", mapBytesString));
            }
            MapBytes = new byte[MapLength];
            for (int iByte = 0; iByte < MapLength; iByte++)
            {
                byte theByte;
                // AllowHexSpecifier takes digits only with no "0x" prefix; "ff" and "FF" are both
                // accepted.
                if (!byte.TryParse(mapBytesString.Substring(2 * iByte, 2), System.Globalization.NumberStyles.AllowHexSpecifier, null, out theByte))
                {
                    throw new Exception(SafeFormat.Format("Invalid time map string '{0}'", mapBytesString));
                }
                MapBytes[iByte] = theByte;
            }

            m_mapBytesString = mapBytesString;
        }

        public TimeMap(byte[] mapBytes)
        {
            if (mapBytes == null)
            {
                throw new ArgumentNullException("mapBytes");
            }
            if (mapBytes.Length != MapLength)
            {
                throw new Exception(SafeFormat.Format("Invalid time map array length of '{0}'", mapBytes.Length));
            }
            // The caller's array is kept as is rather than copied, so later changes to it also
            // change this map.
            MapBytes = mapBytes;
            m_mapBytesString = string.Empty;
            for (int iByte = 0; iByte < MapLength; iByte++)
            {
                // Each byte becomes two upper-case hex digits, giving the same 42-character form
                // the string constructor accepts.
                m_mapBytesString += SafeFormat.Format("{0:X2}", mapBytes[iByte]);
            }
        }

        public bool IsEnabled(DateTime dateTime)
        {
            return IsEnabled(dateTime.DayOfWeek, dateTime.Hour);
        }

        /// <summary>
        /// hour must be 0..23; larger values move into the following day's bytes.
        /// </summary>
        public bool IsEnabled(DayOfWeek dayOfWeek, int hour)
        {
            // byteList is a 21-byte array that defines when access 
            // is available during a week.
            // By using 21 bytes (21 * 8 = 168 = 7 * 24) this array 
            // represents the weekly schedule in hours.
            // If the bit is set, then access is allowed for
            // the current user during the specified hours.

            // Offset of the hour map.
            int dayOffset = (int)dayOfWeek * 3 + 1;
            // Calculate which byte to use for this factor.
            int iByte = (dayOffset + (hour / 8)) % MapLength;

            // calculate the bit mask for this factor.
            int bitMask = 1 << (hour % 8);

            // Example: Sunday (0) hour 0 gives dayOffset 1 and bit 0 of byte 1; Saturday (6) hour
            // 23 gives (19 + 2) % 21 = byte 0, bit 7. The +1 offset and the modulo wrap the last
            // hours of Saturday round to byte 0.
            return ((MapBytes[iByte] & bitMask) != 0);
        }

        public bool AreAllEnabled()
        {
            foreach (byte theByte in MapBytes)
            {
                if (theByte != 0xFF)
                {
                    return false;
                }
            }
            return true;
        }

        public bool AreAllDisabled()
        {
            foreach (byte theByte in MapBytes)
            {
                if (theByte != 0x00)
                {
                    return false;
                }
            }
            return true;
        }

        public override string ToString()
        {
            return SafeFormat.Format("({0})", m_mapBytesString);
        }
    }
}
