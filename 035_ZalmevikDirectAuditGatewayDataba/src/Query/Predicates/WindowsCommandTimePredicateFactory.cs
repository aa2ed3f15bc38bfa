/*
 * Registers "inputcommandtime" for Windows audit queries as a date-time predicate factory. Clone
 * creates a new instance and copies the base members into it.
 */
using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.Log;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common.SqlClr.ExpressionNodes;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// WindowsAudit Command Time Predicate 
    /// </summary>
    [PredicateKeyword("inputcommandtime", typeof(WindowsAudit),
        "Unix Command Time", "inputcommandtime", "", true)]
    public class WindowsCommandTimePredicateFactory : DateTimePredicateFactory
    {
        /// <summary>
        /// Get the sql column name
        /// </summary>
        internal override Enum DbColumn
        {
            // Returning null instead of a column means no database column is tied to this keyword
            // for the Windows target, so a where clause has nothing to compare against.
            get
            {
                return null;
            }
        }


        /// <summary>
        /// Clone Method
        /// </summary>
        public override object Clone()
        {
            var cloneFactory = new WindowsCommandTimePredicateFactory();
            CloneBaseMembersTo(cloneFactory);

            return cloneFactory;
        }
    }
}
