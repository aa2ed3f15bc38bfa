/*
 * A result group whose key is the session's user name, lower-cased with the current culture. Names
 * that differ only in letter case therefore fall into the same group.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    public class UserGroup : Group
    {
        protected internal UserGroup(UserGroupFactory groupFactory, QueryRun.Output queryOutput)
            : base(groupFactory, queryOutput)
        {
        }

        protected override string InternalKey
        {
            get
            {
                object value = this[Session.UserName];
                // A database NULL user name cannot form a key, so the getter throws instead of
                // returning a key.
                if (value is DBNull)
                {
                    throw new ApplicationException("Missing AdUserSid in QueryRun.Output");
                }
                // Convert user name to lower case for case sensitive, see AD-09969
                return ((string)value).ToLower(CultureInfo.CurrentCulture);
            }
        }
    }
}
