using System;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common.SqlClr.ExpressionNodes;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// UnixAudit Command Time Predicate 
    /// </summary>
    [PredicateKeyword("inputcommandtime", typeof(UnixAudit),
        "Unix Command Time", "inputcommandtime", "", true)]
    public class UnixCommandTimePredicateFactory : DateTimePredicateFactory
    {
        /// <summary>
        /// Get the sql column name
        /// </summary>
        internal override Enum DbColumn
        {
            // The "inputcommandtime" keyword for Unix sessions is matched against the time column
            // of the command table.
            get
            {
                return Command.Time;
            }
        }


        /// <summary>
        /// Clone Method
        /// </summary>
        public override object Clone()
        {
            // Creates the concrete type so the clone still resolves to the command time column.
            var cloneFactory = new UnixCommandTimePredicateFactory();
            CloneBaseMembersTo(cloneFactory);

            return cloneFactory;
        }
    }



    /// <summary>
    /// UnixAudit Command Time Predicate 
    /// </summary>
    public class UnixCommandTimePredicateFactoryForReports : DateTimePredicateFactory
    {
        /// <summary>
        /// Get the sql column name
        /// </summary>
        internal override Enum DbColumn
        {
            // Same column as the keyword-bound factory, but this class carries no PredicateKeyword
            // attribute, so it is never picked up by keyword lookup.
            get
            {
                return Command.Time;
            }
        }


        /// <summary>
        /// Clone Method
        /// </summary>
        public override object Clone()
        {
            // Clones into this report variant, not into the keyword-bound factory.
            var cloneFactory = new UnixCommandTimePredicateFactoryForReports();
            CloneBaseMembersTo(cloneFactory);

            return cloneFactory;
        }
    }
}
