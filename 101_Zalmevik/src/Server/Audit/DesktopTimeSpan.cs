/*
 * Plain data holder for start and end values, an audited flag and a desktop name.
 */
namespace Zalmevik.Server.Audit
{
    public class DesktopTimeSpan
    {
        public long Start { get; set; }
        public long End { get; set; }
        public bool Audited { get; set; }
        public string DesktopName { get; set; }
    }
}
