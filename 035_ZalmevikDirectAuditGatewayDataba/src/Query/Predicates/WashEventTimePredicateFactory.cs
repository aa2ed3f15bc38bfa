/*
 * Provides a date-time predicate factory bound to the WashEvent.SystemTime column. Unlike the
 * other date-time factories here, it carries no keyword attribute. Clone creates a new instance
 * and copies the base members into it.
 */
using System;
using Zalmevik.DirectAudit.Common.Log;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common.SqlClr.ExpressionNodes;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// Wash Event Time Predicate 
    /// </summary>
    public class WashEventTimePredicateFactory : DateTimePredicateFactory
    {
        /// <summary>
        /// Get the sql column name
        /// </summary>
        internal override Enum DbColumn
        {
            get
            {
                return WashEvent.SystemTime;
            }
        }


        /// <summary>
        /// Clone Method
        /// </summary>
        public override object Clone()
        {
            // A new instance of the same type is created so that the clone keeps the WashEvent
            // column.
            var cloneFactory = new WashEventTimePredicateFactory();
            CloneBaseMembersTo(cloneFactory);

            return cloneFactory;
        }
    }
}
