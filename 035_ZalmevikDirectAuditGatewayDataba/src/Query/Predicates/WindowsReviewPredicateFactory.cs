/*
 * Maps the "review" keyword for Windows audit queries to an enum predicate over SessionStatus
 * values, stored in the status table's state column. It uses the same column, enum and NULL
 * handling as the Unix review factory. Clone returns a new factory with the base members copied.
 */
using System;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// WindowsReviewPredicateFactory Class
    /// </summary>
    [PredicateKeyword("review", typeof(WindowsAudit),
        "Review Status", "review", "", true)]
    class WindowsReviewPredicateFactory : EnumPredicateFactory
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
        /// NULL review states are compared as SessionStatus.None, so "!=" tests include them.
        /// Populate rejects "= None", so parsed text cannot select these rows by equality.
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
            var cloneFactory = new WindowsReviewPredicateFactory();
            CloneBaseMembersTo(cloneFactory);

            return cloneFactory;
        }
    }
}
