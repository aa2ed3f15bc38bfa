using System;

namespace Zalmevik.Dravonex.Core.Utilities
{
    public class DateTimeUtils
    {
        [Flags]
        public enum DaysOfWeek
        {
            /// <summary>
            /// These bits are 1 &lt;&lt; (int)DayOfWeek, matching the shift used in InDayOfWeek.
            /// </summary>
            Sunday = 1,
            Monday = 2,
            Tuesday = 4,
            Wednesday = 8,
            Thursday = 16,
            Friday = 32,
            Saturday = 64
        };

        /// <summary>
        /// Get midnight of today in UTC in DateTime format.
        /// </summary>
        /// <returns>Today's midnight UTC in DateTime format</returns>
        public static DateTime GetTodaysMidnightUTC()
        {
            DateTime now = DateTime.UtcNow;
            // Gives 00:00 UTC of the current UTC date.
            return now.Subtract(now.TimeOfDay);
        }

        /// <summary>
        /// Tells if current day is in the specified group of days
        /// </summary>
        /// <param name="daysOfWeek">bit masks of the week days</param>
        /// <param name="useUserLocalTime">true if local time should be used</param>
        /// <param name="tzOffset">timezone offset of the user</param>
        /// <returns></returns>
        public static bool InDayOfWeek(int daysOfWeek, bool useUserLocalTime, TimeSpan? tzOffset)
        {
            DateTime now = DateTime.UtcNow;
            if (useUserLocalTime)
                now = now.Subtract(tzOffset ?? TimeSpan.Zero);

            // True when the bit for the current day is set. For Wednesday (3) the mask is 8.
            return((daysOfWeek & (0x01 << (int)now.DayOfWeek)) == (0x01 << (int)now.DayOfWeek));
        }

        /// <summary>
        /// Check if current time is in the specified time range.
        /// </summary>
        /// <param name="startTime">The start time of the time range.</param>
        /// <param name="endTime">The end time of the time range.</param>
        /// <param name="useUserLocalTime">local time</param>
        /// <param name="tzOffset">tzOffset</param>
        /// <returns><see langword="true"/> if current time is in the specified time range.</returns>
        public static bool InTimeRange(TimeSpan startTime, TimeSpan endTime, bool useUserLocalTime, TimeSpan? tzOffset)
        {
            // The window bounds are anchored to the UTC day, while "now" may be shifted to local
            // time below.
            DateTime midnight = GetTodaysMidnightUTC();
            DateTime start = midnight.Add(startTime); //i.e. startTime 8pm will be 8pm today
            DateTime end = midnight.Add(endTime);  //i.e. endTime 5am might be 5am tomorrow
            DateTime now = DateTime.UtcNow;

            if (useUserLocalTime)
            {
                now = now.Subtract(tzOffset ?? TimeSpan.Zero);

                //normalize time to current interval in case user's local time will be different day
                var dayOf = TimeSpan.FromDays(1);
                // Moves the local "now" back into the same 24-hour span as start and end, so only
                // its time of day is compared.
                if (now < midnight)
                    now += dayOf;
                else if (now >= midnight + dayOf)
                    now -= dayOf;
            }

            // Both bounds are inclusive.
            if (startTime <= endTime)
                return (start <= now && now <= end);
           
            //UTC time in Los Angeles timezone
            //start= start time, end = end time, utc= utc time
            //UTC 5:00am   UTC 8:00pm UTC 11:00am
            //  |             |          |
            //--+-------------+----------+-------->
            //  |             |          |
            //  |7pm (UST 8pm)|5am(UST 6am)
            //  |             |
            //  |1am(UST 5am) |
            //In above case, range of start> end, and utc will be in the time range of
            //midnight to end and start to midnight  00:00:00-5am and 8pm to 23:59:59pm

            return (now >= start || now <= end);
        }
    }
}
