/*
 * Defines a query-result group keyed by user name, built from one row of QueryRun output supplied
 * through a UserGroupFactory.
 */
using System;
using System.Globalization;

using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    public class UserGroup : Group
    {
        protected internal UserGroup(
            UserGroupFactory groupFactory,
            StoredProcedures.QueryRun.Output queryOutput) :
            base(groupFactory, queryOutput)
        {
        }

        protected override string InternalKey
        {
            get
            {
                // The key comes from the Session.UserName column. A database null there throws
                // ApplicationException. Otherwise the value is lowercased with the current
                // culture, so "ALICE" and "alice" both yield the key "alice" and fall into one
                // group.
                object userSid = this[Session.UserName];

                if (userSid is DBNull)
                {
                    throw new ApplicationException("Missing AdUserSid in QueryRun.Output");
                }

                //we should ignore cases
                return ((String)userSid).ToLower(CultureInfo.CurrentCulture);
            }
        }
    }
}
