using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.Log;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common.SqlClr.ExpressionNodes;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// EnumPredicateFactory base class
    /// </summary>
    [PredicateType(typeof(EnumPredicate))]
    public abstract class EnumPredicateFactory : PredicateFactory
    {
        /// <summary>
        /// full type information of Enum type
        /// </summary>
        public abstract Type TargetEnum { get; }

        /// <summary>
        /// if a column is null, used to replace
        /// </summary>
        public virtual object IfNullValue 
        {
            // Null means the column is compared as it is, so rows where it is NULL never match
            // either "=" or "<>".
            get
            {
                return null;
            }
        }
    }
}
