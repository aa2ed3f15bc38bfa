/*
 * Marks this abstract factory base as producing DateTimePredicate instances, so that subclasses
 * build date and time predicates.
 */
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.QueryBase.Predicates;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    [PredicateType(typeof(DateTimePredicate))]
    public abstract class DateTimePredicateFactory : PredicateFactory
    {
        protected DateTimePredicateFactory()
        {
        }
    }
}
