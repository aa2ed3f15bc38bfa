/*
 * Module protocol version sent to clients during a version exchange.
 */
namespace Zalmevik.DirectAudit
{
    internal class AuditTrailModVersion
    {
        public AuditTrailModVersion()
        {
        }

        public static int version = 1;
    }
}
