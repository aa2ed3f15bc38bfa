/*
 * Maps the "review" keyword for Unix audit queries to an enum predicate over SessionStatus values,
 * stored in the status table's state column. Rows whose column is NULL are compared as
 * SessionStatus.None, so a "!=" test also matches them. Clone returns a new factory with the base
 * members copied.
 */
using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.Log;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// UnixReviewPredicateFactory Class
    /// </summary>
    [PredicateKeyword("review", typeof(UnixAudit),
        "Review Status", "review", "", true)]
    class UnixReviewPredicateFactory : EnumPredicateFactory
    {
        /// <summary>
        /// Get the sql column name
        /// </summary>
        internal override Enum DbColumn
        {
            get
            {
                return Status.State;
            }
        }
        public override Type TargetEnum
        {
            get
            {
                return typeof(SessionStatus);
            }
        }
        /// <summary>
        /// EnumPredicate.Populate refuses an equals test for None, so through parsed text these
        /// NULL rows can be reached only by a "!=" test.
        /// </summary>
        public override object IfNullValue
        {
            get
            {
                return SessionStatus.None;
            }
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns>clone factory</returns>
        public override object Clone()
        {
            var cloneFactory = new UnixReviewPredicateFactory();
            CloneBaseMembersTo(cloneFactory);

            return cloneFactory;
        }
    }
}
