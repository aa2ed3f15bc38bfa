using System.Data.SqlClient;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// Represents a predicate factory that creates DateTimePredicate.
    /// </summary>
    [PredicateType(typeof(DateTimePredicate))]
    public abstract class DateTimePredicateFactory : PredicateFactory
    {
    }
}
