using System;
using Zalmevik.DirectAudit.Common.Log;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates.Secondary
{
    /// <summary>
    /// fulltext predicate for unix command
    /// </summary>
    [PredicateKeyword("command", typeof(UnixAudit),
        "Unix Outputs and Commands", "command", "For Example:\r\n" +
"Type a search phrase (dacontrol --enable) to search for sessions where the string \"dacontrol --enable\" was returned as output.\n"
+"To search multiple phrases, enter each one on separate line.\n\r\n", true)]
    class UnixCommandFullTextPredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// Get the sql column name
        /// </summary>
        internal override Enum DbColumn
        {
            // Returns the column set by SetDbColumn, or Command.Command when it was never set.
            get
            {
                return m_dbColumn;
            }
        }

        /// <summary>
        /// does the query need to build a sub query
        /// </summary>
        internal override bool BuildSubQuery
        {
            // Command text sits in a separate table, so the search runs as a subquery joined back
            // to sessions.
            get { return true; }
        }

        /// <summary>
        /// external query's db column
        /// </summary>
        internal override Enum SubQueryExternalKeyDbColumn
        {
            // The outer session id is matched against the subquery's command session id, pairing
            // each session with its commands.
            get { return Session.SessionId; }
        }

        /// <summary>
        /// sub query's db column
        /// </summary>
        internal override Enum SubQueryKeyDbColumn
        {
            get { return Command.SessionId; }
        }

        /// <summary>
        /// The default column is command text; SetDbColumn may replace it after construction.
        /// </summary>
        private Enum m_dbColumn = Command.Command;

        /// <summary>
        /// Is a fulltext search
        /// </summary>
        public override bool IsFullTextSearch
        {
            get
            {
                return true;
            }
        }

  
        /// <summary>
        /// Clone
        /// </summary>
        public override object Clone()
        {
            // The base members and the column chosen with SetDbColumn are copied to the clone.
            var cloneFactory = new UnixCommandFullTextPredicateFactory();
            CloneBaseMembersTo(cloneFactory);
            cloneFactory.m_dbColumn = m_dbColumn;

            return cloneFactory;
        }

        /// <summary>
        /// set db column
        /// </summary>
        public void SetDbColumn(Enum dbColumn)
        {
            // Any enum column is accepted without checking that it belongs to the command table.
            m_dbColumn = dbColumn;
        }
    }
}
