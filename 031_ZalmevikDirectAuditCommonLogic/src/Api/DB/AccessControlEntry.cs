/*
 * Pairs a trustee with an integer access-rights value. Both are set once in the constructor and
 * exposed read-only, with no checks on either.
 */
extern alias gateway;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.SqlClr;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    public class AccessControlEntry
    {
        private int m_accessRights;
        private Trustee m_trustee;

        public AccessControlEntry(Trustee trustee, int accessRights)
        {
            m_trustee = trustee;
            m_accessRights = accessRights;
        }

        public Trustee Trustee { get { return m_trustee; } }
        public int AccessRights { get { return m_accessRights; } }
    }
}
