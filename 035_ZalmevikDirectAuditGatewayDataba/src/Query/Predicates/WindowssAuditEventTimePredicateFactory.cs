using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common.SqlClr.ExpressionNodes;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// WindowsAudit Event Time Predicate 
    /// </summary>
    [PredicateKeyword("eventtime", typeof(WindowsAudit),
        "Session Time", "time", "", true)]
    class WindowsAuditEventTimePredicateFactory : DateTimePredicateFactory
    {
        /// <summary>
        /// Get the sql column name
        /// </summary>
        internal override System.Enum DbColumn
        {
            // Windows sessions filter "eventtime" on the audit trail event time column.
            get
            {
                return AuditTrailEvent.EventTime;
            }
        }


        /// <summary>
        /// Clone Method
        /// </summary>
        public override object Clone()
        {
            // Creates the concrete type so the clone keeps this column binding.
            var cloneFactory = new WindowsAuditEventTimePredicateFactory();
            CloneBaseMembersTo(cloneFactory);

            return cloneFactory;
        }
    }

    /// <summary>
    /// UnixAudit Event Time Predicate 
    /// </summary>
    [PredicateKeyword("eventtime", typeof(UnixAudit),
        "Session Time", "time", "", true)]
    class UnixAuditEventTimePredicateFactory : DateTimePredicateFactory
    {
        /// <summary>
        /// Get the sql column name
        /// </summary>
        internal override System.Enum DbColumn
        {
            // Unix sessions use the same audit trail event time column as Windows; only the target
            // type in the attribute differs.
            get
            {
                return AuditTrailEvent.EventTime;
            }
        }


        /// <summary>
        /// Clone Method
        /// </summary>
        public override object Clone()
        {
            // Creates the concrete type so the clone keeps this column binding.
            var cloneFactory = new UnixAuditEventTimePredicateFactory();
            CloneBaseMembersTo(cloneFactory);

            return cloneFactory;
        }
    }
}
