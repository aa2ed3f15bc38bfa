namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// date time format for sql function convert
    /// </summary>
    public class DateTimeCustomeFormat
    {
        /// <summary>
        /// Custom .NET format string for full date and time; the letters are case sensitive, so
        /// "MM" is month and "mm" is minutes, and "HH" gives a 24-hour clock.
        /// </summary>
        public const string Format = "yyyy-MM-dd HH:mm:ss";
        public const string FormatDate = "yyyy-MM-dd";
        public const string FormatTime = "HH:mm:ss";
    }
}
