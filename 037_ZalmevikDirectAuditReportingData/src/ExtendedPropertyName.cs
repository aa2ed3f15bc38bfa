/*
 * Defines one public string constant, INSTALLATION_ID, for shared use.
 */
namespace Zalmevik.DirectAudit.ReportingDatabase
{
    public class ExtendedPropertyName
    {
        public const string INSTALLATION_ID = "Zalmevik.InstallationId";
    }
}
