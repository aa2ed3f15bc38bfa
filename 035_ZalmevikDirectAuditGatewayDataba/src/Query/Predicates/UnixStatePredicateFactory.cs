/*
 * Maps the "state" keyword for Unix audit queries to an enum predicate over the State enum, stored
 * in the session table's state column. IfNullValue is not overridden, so it stays null and
 * EnumPredicate compares the column without ISNULL. Rows with a NULL state therefore match neither
 * "=" nor "!=".
 */
using System;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// UnixStatusPredicateFactory Class
    /// </summary>
    [PredicateKeyword("state", typeof(UnixAudit),
        "State", "state", "", true)]
    class UnixStatePredicateFactory : EnumPredicateFactory
    {
        /// <summary>
        /// Get the sql column name
        /// </summary>
        internal override Enum DbColumn
        {
            get
            {
                return Session.State;
            }
        }
        public override Type TargetEnum
        {
            get
            {
                return typeof(State);
            }
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns>clone factory</returns>
        public override object Clone()
        {
            // The copy receives only the base members; this factory has no fields of its own.
            var cloneFactory = new UnixStatePredicateFactory();
            CloneBaseMembersTo(cloneFactory);

            return cloneFactory;
        }
    }
}
