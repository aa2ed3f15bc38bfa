namespace Zalmevik.DirectAudit.AuditDatabase
{
    /// <summary>
    /// Permission set SqlScript gives the assembly: the procedures read the SQL Server instance's
    /// registry keys, the disks and trace files, so the assembly needs EXTERNAL_ACCESS (SAFE on
    /// Amazon RDS, where the upgrade check also asks for EXTERNAL ACCESS ASSEMBLY).
    /// </summary>
    public class AssemblyAccessType
    {
        public const bool EXTERNAL_ACCESS = true;
    }
}
