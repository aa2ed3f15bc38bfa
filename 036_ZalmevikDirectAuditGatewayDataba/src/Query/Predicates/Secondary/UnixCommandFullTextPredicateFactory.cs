/*
 * Provides full text search over recorded Unix commands and outputs under the "command" keyword.
 * The matched column sits in the Command table and is paired with sessions through a sub-query
 * that links Command.SessionId to Session.SessionId. The column can be replaced per instance with
 * SetDbColumn, and Clone carries that choice over to copies.
 */
using System;
using System.Resources;

using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates.Secondary
{
    /// <summary>
    /// The help text asks for one phrase per line when several phrases are searched.
    /// </summary>
    [PredicateKeyword("command", typeof(UnixAudit), "Unix Outputs and Commands", "command",
        "For Example:\r\nType a search phrase (dacontrol --enable) to search for sessions where the string \"dacontrol --enable\" was returned as output.\nTo search multiple phrases, enter each one on separate line.\n\r\n",
        true)]
    class UnixCommandFullTextPredicateFactory : StringPredicateFactory
    {
        // Members -----------------------------------------------------------------------------------------------
        #region Class member variables
        private Enum m_dbColumn = Command.Command;
        #endregion

        // Methods =================================================================================================================
        #region Public Methods

        public void SetDbColumn(Enum dbColumn)
        {
            // Only the searched column changes; the sub-query keys stay Command.SessionId and
            // Session.SessionId, so a replacement column is still paired through that key.
            m_dbColumn = dbColumn;
        }
        #endregion

        // Properties ==============================================================================================================
        #region Internal Properties

        internal override Enum DbColumn
        {
            get { return m_dbColumn; }
        }

        internal override bool BuildSubQuery
        {
            // Always true here, since command text lives in Command rows rather than in Session.
            get { return true; }
        }

        internal override Enum SubQueryExternalKeyDbColumn
        {
            get { return Session.SessionId; }
        }

        internal override Enum SubQueryKeyDbColumn
        {
            get { return Command.SessionId; }
        }

        #endregion
        #region Public Properties

        public override bool IsFullTextSearch
        {
            get { return true; }
        }

        #endregion

        #region  Cloneable
        // Cloneable Interface ---------------------------------------------------------------------------------------------
        public override Object Clone()
        {
            UnixCommandFullTextPredicateFactory clone = new UnixCommandFullTextPredicateFactory();
            CloneBaseMembersTo(clone);
            // Copied after CloneBaseMembersTo so a replaced column survives cloning instead of
            // reverting to Command.Command.
            clone.m_dbColumn = m_dbColumn;

            return clone;
        }
        #endregion
    }

}
