using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// NumberPredicateFactory base class
    /// </summary>
    [PredicateType(typeof(NumberPredicate))]
    public abstract class NumberPredicateFactory : PredicateFactory
    {
    }
}
