/*
 * Maps the "state" keyword for Windows audit queries to an enum predicate over the State enum,
 * stored in the session table's state column. No IfNullValue is given, so the column is compared
 * without ISNULL, and rows with a NULL state match neither "=" nor "!=".
 */
using System;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// WindowsStatePredicateFactory Class
    /// </summary>
    [PredicateKeyword("state", typeof(WindowsAudit),
        "State", "state", "", true)]
    class WindowsStatePredicateFactory : EnumPredicateFactory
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
            // The copy receives only the base members; this factory adds no fields of its own.
            var cloneFactory = new WindowsStatePredicateFactory();
            CloneBaseMembersTo(cloneFactory);

            return cloneFactory;
        }
    }
}
