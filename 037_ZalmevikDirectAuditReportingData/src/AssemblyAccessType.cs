namespace Zalmevik.DirectAudit.ReportingDatabase
{
    /// <summary>
    /// Being const, the value is compiled into every assembly that references it.
    /// </summary>
    public class AssemblyAccessType
    {
        public const bool EXTERNAL_ACCESS = true;//could be SAFE, UNSAFE, EXTERNAL_ACCESS
    }
}
