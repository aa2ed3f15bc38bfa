/*
 * Declares an abstract predicate factory base with a protected parameterless constructor, tied to
 * DateTimePredicate through the PredicateType attribute, and adds no members of its own.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    [PredicateType(typeof(DateTimePredicate))]
    public abstract class DateTimePredicateFactory : PredicateFactory
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected DateTimePredicateFactory()
        {
        }
    }
}
