/*
 * Defines a query-result group keyed by machine name, built from one row of QueryRun output
 * through the base Group class.
 */
using System;

using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    public class MachineGroup : Group
    {
        protected internal MachineGroup(
            MachineGroupFactory groupFactory,
            StoredProcedures.QueryRun.Output queryOutput) :
            base(groupFactory, queryOutput)
        {
        }

        protected override string InternalKey
        {
            get
            {
                // The key is the raw Session.MachineName value, with no case change. A database
                // null in that column throws ApplicationException instead of producing a key.
                object machine = this[Session.MachineName];

                if (machine is DBNull)
                {
                    throw new ApplicationException("Missing MachinePrincipal in QueryRun.Output");
                }

                return (String)machine;
            }
        }
    }
}
