namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Permission set SqlScript gives the assembly: the procedures open connections to the audit
    /// store databases and read the SQL Server instance's registry keys, so the assembly needs
    /// EXTERNAL_ACCESS (the upgrade script checks for EXTERNAL ACCESS ASSEMBLY).
    /// </summary>
    public class AssemblyAccessType
    {
        public const bool EXTERNAL_ACCESS = true;
    }
}
