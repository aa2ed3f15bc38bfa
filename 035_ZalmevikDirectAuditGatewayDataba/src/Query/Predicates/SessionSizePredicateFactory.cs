using System;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// Size predicate for aql "size"
    /// </summary>
    [PredicateKeyword("size", typeof(UnixAudit),
        "Session Size", "size", "Search by Session's size on disk (in Kilobytes).", true)]
    public class UnixSessionSizePredicateFactory : NumberPredicateFactory
    {
        /// <summary>
        /// Get the sql column name
        /// </summary>
        internal override Enum DbColumn
        {
            get
            {
                // Session size for Unix sessions; the keyword description states the unit is
                // kilobytes, so "size > 1024" means over 1024 KB.
                return Session.Size;
            }
        }


        /// <summary>
        /// Clone
        /// </summary>
        public override object Clone()
        {
            // Creates the concrete type so the clone keeps the size column.
            var cloneFactory = new UnixSessionSizePredicateFactory();
            CloneBaseMembersTo(cloneFactory);

            return cloneFactory;
        }
    }



    /// <summary>
    /// Size predicate for aql "size"
    /// </summary>
    [PredicateKeyword("size", typeof(WindowsAudit),
        "Session Size", "size", "Search by Session's size on disk (in Kilobytes).", true)]
    public class WindowsSessionSizePredicateFactory : NumberPredicateFactory
    {
        /// <summary>
        /// Get the sql column name
        /// </summary>
        internal override Enum DbColumn
        {
            get
            {
                // Windows sessions use the same session size column and the same kilobyte unit as
                // the Unix factory.
                return Session.Size;
            }
        }


        /// <summary>
        /// Clone
        /// </summary>
        public override object Clone()
        {
            // Creates the concrete type so the clone keeps the size column.
            var cloneFactory = new WindowsSessionSizePredicateFactory();
            CloneBaseMembersTo(cloneFactory);

            return cloneFactory;
        }
    }
}
