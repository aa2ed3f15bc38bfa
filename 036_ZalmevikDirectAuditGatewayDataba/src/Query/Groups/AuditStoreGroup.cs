/*
 * Produces the grouping key for query output rows grouped by audit store. The constructor hands
 * its factory and output row to Group, and InternalKey reads the row's Session.AuditStoreId
 * through the base indexer and turns it into text.
 */
using System;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Data.SqlTypes;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    public class AuditStoreGroup : Group
    {
        #region Constructors and Destructors
        protected internal AuditStoreGroup(AuditStoreGroupFactory groupFactory, QueryRun.Output queryOutput)
            : base(groupFactory, queryOutput)
        {
        }
        #endregion

        #region Private Properties
        override protected string InternalKey
        {
            get
            {
                    object value = this[Session.AuditStoreId];

                    // A DBNull id stops grouping with an ApplicationException instead of producing
                    // a key; a non-null id of 12 becomes the key "12".
                    if (value is DBNull)
                    {
                        throw new ApplicationException(
                            "Missing AuditStoreId in QueryRun.Output");
                    }
                    // Note: for audit store group, key is the same as the column value
                    return ((int)value).ToString();
            }
        }
        #endregion
    }
}
