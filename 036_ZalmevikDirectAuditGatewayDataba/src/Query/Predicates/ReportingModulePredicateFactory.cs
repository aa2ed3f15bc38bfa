/*
 * Declares string search predicate factories for session queries, one class per keyword and target
 * type, with the PredicateKeyword attribute binding keywords such as "module", "comment",
 * "account" or "tty" to WindowsAudit, X11Audit or UnixAudit. Each class tells
 * StringPredicateFactory which table column to match through DbColumn, and whether that match is
 * full text or exact. Where the column lives in an event or detail table, BuildSubQuery is true,
 * and SubQueryKeyDbColumn and SubQueryExternalKeyDbColumn pair that table's session id with
 * Session.SessionId. Clone builds a fresh instance, copies base state with CloneBaseMembersTo,
 * then copies any column or flag the class keeps per instance.
 */
using System;
using System.Reflection;
using System.Resources;

using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// The "module" keyword, its label and its help text are repeated word for word on the X11 and
    /// Unix classes below, so the target type passed second is the only thing that tells the three
    /// registrations apart.
    /// </summary>
    [PredicateKeyword("module", typeof(WindowsAudit), "Windows and Linux Desktop Applications",
        "application", "For Example:\r\nType \"Microsoft Word\" or \"Winword\" to search for sessions where the Microsoft Word was used.\r\n\r\n\r\n\r\n",
        true)]
    class WindowsModulePredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// Key column of the sub-query: the session id stored on each WashEvent row, so matching
        /// module rows can be traced back to their session.
        /// </summary>
        readonly Enum m_subQueryKeyDbColumn = WashEvent.SessionId;
        /// <summary>
        /// Outer column that the WashEvent session id is paired with, so a module match is reported
        /// against Session rows.
        /// </summary>
        readonly Enum m_subQueryExternalKeyDbColumn = Session.SessionId;
        // Properties ==============================================================================================================
        #region Internal Properties

        internal override Enum DbColumn
        {
            // The module text is held in WashEvent rows rather than in Session, which is why this
            // class also supplies sub-query key columns.
            get { return WashEvent.Module; }
        }

        internal override bool BuildSubQuery
        {
            // Unconditional here, unlike UnixCommentPredicateFactory, which can switch its
            // sub-query off per instance.
            get { return true; }
        }

        internal override Enum SubQueryKeyDbColumn
        {
            get { return m_subQueryKeyDbColumn; }
        }

        internal override Enum SubQueryExternalKeyDbColumn
        {
            get { return m_subQueryExternalKeyDbColumn; }
        }

        #endregion
        #region Public Properties

        public override bool IsFullTextSearch
        {
            // Module names are searched as full text, so a phrase such as "Winword" from the help
            // text is not required to equal the whole column value.
            get { return true; }
        }

        #endregion

        #region  Cloneable

        /// <summary>
        /// Only base members need copying: the two readonly key fields are set again by the new
        /// instance's own field initialisers, giving the clone the same pair.
        /// </summary>
        public override Object Clone()
        {
            WindowsModulePredicateFactory clone = new WindowsModulePredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    /// <summary>
    /// X11 counterpart of the Windows module search, reading X11Event instead of WashEvent but
    /// otherwise configured the same way.
    /// </summary>
    [PredicateKeyword("module", typeof(X11Audit), "Windows and Linux Desktop Applications",
        "application", "For Example:\r\nType \"Microsoft Word\" or \"Winword\" to search for sessions where the Microsoft Word was used.\r\n\r\n\r\n\r\n",
        true)]
    class X11ModulePredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// X11Event.SessionId plays the role WashEvent.SessionId plays for Windows, tying each X11
        /// event row to its session.
        /// </summary>
        readonly Enum m_subQueryKeyDbColumn = X11Event.SessionId;
        readonly Enum m_subQueryExternalKeyDbColumn = Session.SessionId;

        // Properties ==============================================================================================================
        #region Internal Properties

        internal override Enum DbColumn
        {
            // Module names for X11 sessions come from X11Event rows, so this column is matched
            // through the sub-query declared below.
            get { return X11Event.Module; }
        }

        internal override bool BuildSubQuery
        {
            get { return true; }
        }

        internal override Enum SubQueryKeyDbColumn
        {
            get { return m_subQueryKeyDbColumn; }
        }

        internal override Enum SubQueryExternalKeyDbColumn
        {
            get { return m_subQueryExternalKeyDbColumn; }
        }
        #endregion
        #region Public Properties

        public override bool IsFullTextSearch
        {
            get { return true; }
        }

        #endregion

        #region  Cloneable
        // Cloneable Interface --------------------------------------------------------------------
        public override Object Clone()
        {
            // A plain copy is enough because this class holds no settable state beyond the
            // readonly key columns.
            X11ModulePredicateFactory clone = new X11ModulePredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }
        #endregion
    }

    /// <summary>
    /// Registers "module" for UnixAudit, but this class overrides neither BuildSubQuery nor the
    /// sub-query key columns, so those come from StringPredicateFactory as is.
    /// </summary>
    [PredicateKeyword("module", typeof(UnixAudit), "Windows and Linux Desktop Applications",
        "application", "For Example:\r\nType \"Microsoft Word\" or \"Winword\" to search for sessions where the Microsoft Word was used.\r\n\r\n\r\n\r\n",
        true)]
    class UnixModulePredicateFactory : StringPredicateFactory
    {
        // Properties ==============================================================================================================
        #region Internal Properties

        internal override Enum DbColumn
        {
            // This class supplies no column for the Unix module search; anything that consumes
            // DbColumn receives null for this keyword and target type.
            get { return null; }
        }

        #endregion
        #region Public Properties

        public override bool IsFullTextSearch
        {
            get { return true; }
        }

        #endregion

        #region  Cloneable

        public override Object Clone()
        {
            UnixModulePredicateFactory clone = new UnixModulePredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    /// <summary>
    /// The comment keyword has an empty help text and, like the module keyword, uses full text
    /// matching over a table other than Session.
    /// </summary>
    [PredicateKeyword("comment", typeof(WindowsAudit), "Comment", "comment", "", true)]
    class WindowsCommentPredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// SessionDetail rows carry their own session id, which serves as the sub-query key for
        /// comment searches.
        /// </summary>
        readonly Enum m_subQueryKeyDbColumn = SessionDetail.SessionId;
        readonly Enum m_subQueryExternalKeyDbColumn = Session.SessionId;
        // Properties ==============================================================================================================
        #region Public Properties

        internal override Enum DbColumn
        {
            // Comments are stored in SessionDetail, one step removed from Session, hence the
            // sub-query pairing below.
            get { return SessionDetail.Comment; }
        }

        internal override bool BuildSubQuery
        {
            get { return true; }
        }

        internal override Enum SubQueryKeyDbColumn
        {
            get { return m_subQueryKeyDbColumn; }
        }

        internal override Enum SubQueryExternalKeyDbColumn
        {
            get { return m_subQueryExternalKeyDbColumn; }
        }

        public override bool IsFullTextSearch
        {
            get { return true; }
        }

        #endregion

        // Methods =================================================================================================================

        #region  Cloneable

        public override Object Clone()
        {
            WindowsCommentPredicateFactory clone = new WindowsCommentPredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    /// <summary>
    /// Same column, keys and matching as the Windows comment search; only the registered target
    /// type differs.
    /// </summary>
    [PredicateKeyword("comment", typeof(X11Audit), "Comment", "comment", "", true)]
    class X11CommentPredicateFactory : StringPredicateFactory
    {
        readonly Enum m_subQueryKeyDbColumn = SessionDetail.SessionId;
        readonly Enum m_subQueryExternalKeyDbColumn = Session.SessionId;
        #region Public Properties

        internal override Enum DbColumn
        {
            // X11 and Windows sessions share this SessionDetail column, so both comment factories
            // search the same data.
            get { return SessionDetail.Comment; }
        }

        internal override bool BuildSubQuery
        {
            get { return true; }
        }

        internal override Enum SubQueryKeyDbColumn
        {
            get { return m_subQueryKeyDbColumn; }
        }

        internal override Enum SubQueryExternalKeyDbColumn
        {
            get { return m_subQueryExternalKeyDbColumn; }
        }

        public override bool IsFullTextSearch
        {
            get { return true; }
        }

        #endregion
        #region  Cloneable

        public override Object Clone()
        {
            X11CommentPredicateFactory clone = new X11CommentPredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    /// <summary>
    /// Unlike the Windows and X11 comment classes, this one lets a caller change its column and
    /// switch its sub-query off per instance.
    /// </summary>
    [PredicateKeyword("comment", typeof(UnixAudit), "Comment", "comment", "", true)]
    class UnixCommentPredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// The sub-query key columns stay fixed even when SetDbColumn replaces the searched column.
        /// </summary>
        readonly Enum m_subQueryKeyDbColumn = SessionDetail.SessionId;
        readonly Enum m_subQueryExternalKeyDbColumn = Session.SessionId;
        // Members -----------------------------------------------------------------------------------------------
        #region Class member variables
        private Enum m_dbColumn = SessionDetail.Comment;
        #endregion

        /// <summary>
        /// Defaults to false, so a new instance builds a sub-query until DisableSubQuery is called;
        /// nothing here sets it back to false.
        /// </summary>
        bool m_disableSubQuery;
        // Methods =================================================================================================================
        #region Public Methods

        public void SetDbColumn(Enum dbColumn)
        {
            // Only the searched column changes; SubQueryKeyDbColumn still reports
            // SessionDetail.SessionId, so the new column stays paired with that key unless
            // DisableSubQuery is also called.
            m_dbColumn = dbColumn;
        }
        public void DisableSubQuery()
        {
            // A one-way switch: once set, BuildSubQuery reports false for the rest of this
            // instance's life and for any clone made afterwards.
            m_disableSubQuery = true;
        }
        #endregion

        // Properties ==============================================================================================================
        #region Internal Properties

        internal override Enum DbColumn
        {
            // Returns SessionDetail.Comment until SetDbColumn replaces it, after which the
            // replacement is reported, including a null one.
            get { return m_dbColumn; }
        }

        #endregion
        #region Public Properties

        public override bool IsFullTextSearch
        {
            get { return true; }
        }

        #endregion

        internal override bool BuildSubQuery
        {
            get
            {
                // A fresh instance reports true; after DisableSubQuery it reports false, while the
                // key column properties below keep returning their values either way.
                if (m_disableSubQuery == true)
                {
                    return false;
                }
                return true; 
            }
        }

        internal override Enum SubQueryKeyDbColumn
        {
            get { return m_subQueryKeyDbColumn; }
        }

        internal override Enum SubQueryExternalKeyDbColumn
        {
            get { return m_subQueryExternalKeyDbColumn; }
        }
        #region  Cloneable
        // Cloneable Interface ---------------------------------------------------------------------------------------------
        public override Object Clone()
        {
            UnixCommentPredicateFactory clone = new UnixCommentPredicateFactory();
            // The column set by SetDbColumn and the disable flag are copied here.
            CloneBaseMembersTo(clone);
            // Without these two assignments a clone would fall back to SessionDetail.Comment and a
            // built sub-query, losing whatever SetDbColumn and DisableSubQuery set on the
            // original.
            clone.m_dbColumn = m_dbColumn;
            clone.m_disableSubQuery = m_disableSubQuery;

            return clone;
        }
        #endregion
    }

    /// <summary>
    /// Matches the event's user name as a plain, non-full-text string; no sub-query columns are
    /// overridden, so those come from StringPredicateFactory.
    /// </summary>
    [PredicateKeyword("eventuser", typeof(WindowsAudit), "User", "user", "", true)]
    class WindowsAuditEventUserPredicateFactory : StringPredicateFactory
    {
        internal override Enum DbColumn
        {
            get { return AuditTrailEvent.Username; }
        }

        /// <summary>
        /// Full text is off for user names, setting this apart from the module and comment searches
        /// in the same file.
        /// </summary>
        public override bool IsFullTextSearch
        {
            get { return false; }
        }
        #region  Cloneable

        public override Object Clone()
        {
            WindowsAuditEventUserPredicateFactory clone = new WindowsAuditEventUserPredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    /// <summary>
    /// X11 registration of the same AuditTrailEvent user name search as the Windows class above.
    /// </summary>
    [PredicateKeyword("eventuser", typeof(X11Audit), "User", "user", "", true)]
    class X11AuditEventUserPredicateFactory : StringPredicateFactory
    {
        internal override Enum DbColumn
        {
            get { return AuditTrailEvent.Username; }
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }
        #region  Cloneable

        public override Object Clone()
        {
            X11AuditEventUserPredicateFactory clone = new X11AuditEventUserPredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    /// <summary>
    /// Machine searches read AuditTrailEvent.Machine as a plain string, with the same shape as the
    /// user name factories.
    /// </summary>
    [PredicateKeyword("eventmachine", typeof(WindowsAudit), "Machine", "machine", "", true)]
    class WindowsAuditEventMachinePredicateFactory : StringPredicateFactory
    {
        internal override Enum DbColumn
        {
            get { return AuditTrailEvent.Machine; }
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }
        #region  Cloneable

        public override Object Clone()
        {
            WindowsAuditEventMachinePredicateFactory clone = new WindowsAuditEventMachinePredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    /// <summary>
    /// X11 twin of the Windows machine search; column and matching are identical.
    /// </summary>
    [PredicateKeyword("eventmachine", typeof(X11Audit), "Machine", "machine", "", true)]
    class X11AuditEventMachinePredicateFactory : StringPredicateFactory
    {
        internal override Enum DbColumn
        {
            get { return AuditTrailEvent.Machine; }
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }
        #region  Cloneable

        public override Object Clone()
        {
            X11AuditEventMachinePredicateFactory clone = new X11AuditEventMachinePredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    /// <summary>
    /// The keyword "eventauditstore" is registered with the label "Machine" and short name
    /// "machine", the same display strings the eventmachine keyword uses.
    /// </summary>
    [PredicateKeyword("eventauditstore", typeof(WindowsAudit), "Machine", "machine", "", true)]
    class WindowsAuditEventAuditStorePredicateFactory : StringPredicateFactory
    {
        internal override Enum DbColumn
        {
            // Session.AuditStoreId is the column AuditStoreGroup unboxes as an int, yet here it is
            // offered through the string predicate base.
            get { return Session.AuditStoreId; }
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }
        #region  Cloneable

        public override Object Clone()
        {
            WindowsAuditEventAuditStorePredicateFactory clone = new WindowsAuditEventAuditStorePredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    /// <summary>
    /// X11 registration of the audit store search, with the same column and display strings as the
    /// Windows one.
    /// </summary>
    [PredicateKeyword("eventauditstore", typeof(X11Audit), "Machine", "machine", "", true)]
    class X11AuditEventAuditStorePredicateFactory : StringPredicateFactory
    {
        internal override Enum DbColumn
        {
            get { return Session.AuditStoreId; }
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }
        #region  Cloneable

        public override Object Clone()
        {
            X11AuditEventAuditStorePredicateFactory clone = new X11AuditEventAuditStorePredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    /// <summary>
    /// Unix sessions use the same AuditTrailEvent user name column as Windows and X11, so all three
    /// eventuser registrations search one column.
    /// </summary>
    [PredicateKeyword("eventuser", typeof(UnixAudit), "User", "user", "", true)]
    class UnixAuditEventUserPredicateFactory : StringPredicateFactory
    {
        internal override Enum DbColumn
        {
            get { return AuditTrailEvent.Username; }
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }
        #region  Cloneable

        public override Object Clone()
        {
            UnixAuditEventUserPredicateFactory clone = new UnixAuditEventUserPredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    /// <summary>
    /// Unix registration of the machine search over AuditTrailEvent.Machine.
    /// </summary>
    [PredicateKeyword("eventmachine", typeof(UnixAudit), "Machine", "machine", "", true)]
    class UnixAuditEventMachinePredicateFactory : StringPredicateFactory
    {
        internal override Enum DbColumn
        {
            get { return AuditTrailEvent.Machine; }
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }
        #region  Cloneable

        public override Object Clone()
        {
            UnixAuditEventMachinePredicateFactory clone = new UnixAuditEventMachinePredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    /// <summary>
    /// Unix registration of the audit store search; column, label and matching mirror the Windows
    /// and X11 classes.
    /// </summary>
    [PredicateKeyword("eventauditstore", typeof(UnixAudit), "Machine", "machine", "", true)]
    class UnixAuditEventAuditStorePredicateFactory : StringPredicateFactory
    {
        internal override Enum DbColumn
        {
            get { return Session.AuditStoreId; }
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }
        #region  Cloneable

        public override Object Clone()
        {
            UnixAuditEventAuditStorePredicateFactory clone = new UnixAuditEventAuditStorePredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    /// <summary>
    /// The session id keyword has help text asking for a GUID string, and its class is public,
    /// unlike most factories in this file.
    /// </summary>
    [PredicateKeyword("sessionid", typeof(WindowsAudit), "Session Id", "Session Id", "Search by Session Id (GUID string format).", true)]
    public class WindowsSessionIdPredicateFactory : StringPredicateFactory
    { 
        internal override Enum DbColumn
        {
            get { return Session.SessionId; }
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        /// <summary>
        /// Exact matching only: an id is compared as a whole value, so a fragment of a GUID is not
        /// meant to match a session.
        /// </summary>
        public override bool IsExactMatchOnly
        {
            get { return true; }
        }

        #region  Cloneable

        public override Object Clone()
        {
            WindowsSessionIdPredicateFactory clone = new WindowsSessionIdPredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion

    }

    /// <summary>
    /// X11 copy of the Windows session id search; exact, non-full-text, on Session.SessionId.
    /// </summary>
    [PredicateKeyword("sessionid", typeof(X11Audit), "Session Id", "Session Id", "Search by Session Id (GUID string format).", true)]
    public class X11SessionIdPredicateFactory : StringPredicateFactory
    {
        internal override Enum DbColumn
        {
            get { return Session.SessionId; }
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        public override bool IsExactMatchOnly
        {
            get { return true; }
        }

        #region  Cloneable

        public override Object Clone()
        {
            X11SessionIdPredicateFactory clone = new X11SessionIdPredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    /// <summary>
    /// Like UnixCommentPredicateFactory, the Unix session id search keeps its column per instance
    /// so SetDbColumn can redirect it, but it has no sub-query switch.
    /// </summary>
    [PredicateKeyword("sessionid", typeof(UnixAudit), "Session Id", "Session Id", "Search by Session Id (GUID string format).", true)]
    class UnixSessionIdPredicateFactory : StringPredicateFactory
    {
        // Members -----------------------------------------------------------------------------------------------
        #region Class member variables
        private Enum m_dbColumn = Session.SessionId;
        #endregion

        // Methods =================================================================================================================
        #region Public Methods

        public void SetDbColumn(Enum dbColumn)
        {
            // Replaces the column for this instance only; exact matching and the disabled full
            // text search stay as they are.
            m_dbColumn = dbColumn;
        }
        #endregion

        // Properties ==============================================================================================================
        #region Internal Properties

        internal override Enum DbColumn
        {
            get { return m_dbColumn; }
        }

        #endregion
        #region Public Properties

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        public override bool IsExactMatchOnly
        {
            get { return true; }
        }

        #endregion

        #region  Cloneable
        // Cloneable Interface ---------------------------------------------------------------------------------------------
        public override Object Clone()
        {
            UnixSessionIdPredicateFactory clone = new UnixSessionIdPredicateFactory();
            CloneBaseMembersTo(clone);
            // Copied after the base members so that a redirected column survives cloning instead
            // of reverting to Session.SessionId.
            clone.m_dbColumn = m_dbColumn;

            return clone;
        }
        #endregion

    }

    /// <summary>
    /// Client name is read straight from Session, so no sub-query members are overridden.
    /// </summary>
    [PredicateKeyword("clientname", typeof(WindowsAudit), "Client Name", "Client Name", "", true)]
    public class WindowsClientNamePredicateFactory : StringPredicateFactory
    {
        // Properties ==============================================================================================================
        #region Internal Properties

        internal override Enum DbColumn
        {
            get { return Session.ClientName; }
        }

        #endregion
        #region Public Properties

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        #endregion

        #region  Cloneable

        public override Object Clone()
        {
            WindowsClientNamePredicateFactory clone = new WindowsClientNamePredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion

    }

    /// <summary>
    /// X11 version of the client name search, identical apart from the target type.
    /// </summary>
    [PredicateKeyword("clientname", typeof(X11Audit), "Client Name", "Client Name", "", true)]
    public class X11ClientNamePredicateFactory : StringPredicateFactory
    {
        #region Internal Properties

        internal override Enum DbColumn
        {
            get { return Session.ClientName; }
        }

        #endregion
        #region Public Properties

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        #endregion

        #region  Cloneable

        public override Object Clone()
        {
            X11ClientNamePredicateFactory clone = new X11ClientNamePredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    /// <summary>
    /// Unix version of the client name search on the same Session column.
    /// </summary>
    [PredicateKeyword("clientname", typeof(UnixAudit), "Client Name", "Client Name", "", true)]
    class UnixClientNamePredicateFactory : StringPredicateFactory
    {
        #region Internal Properties

        internal override Enum DbColumn
        {
            get { return Session.ClientName; }
        }

        #endregion
        #region Public Properties

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        #endregion

        #region  Cloneable

        public override Object Clone()
        {
            UnixClientNamePredicateFactory clone = new UnixClientNamePredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    /// <summary>
    /// Display names sit on Session and are matched without full text, the same way as client
    /// names.
    /// </summary>
    [PredicateKeyword("displayname", typeof(WindowsAudit), "User Display Name", "displayname", "", true)]
    public class WindowsUserDisplayNamePredicateFactory : StringPredicateFactory
    {
        // Properties ==============================================================================================================
        #region Internal Properties

        internal override Enum DbColumn
        {
            get { return Session.DisplayName; }
        }

        #endregion
        #region Public Properties

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        #endregion

        #region  Cloneable

        public override Object Clone()
        {
            WindowsUserDisplayNamePredicateFactory clone = new WindowsUserDisplayNamePredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    [PredicateKeyword("displayname", typeof(X11Audit), "User Display Name", "displayname", "", true)]
    public class X11UserDisplayNamePredicateFactory : StringPredicateFactory
    {
        #region Internal Properties

        internal override Enum DbColumn
        {
            get { return Session.DisplayName; }
        }

        #endregion
        #region Public Properties

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        #endregion

        #region  Cloneable

        public override Object Clone()
        {
            X11UserDisplayNamePredicateFactory clone = new X11UserDisplayNamePredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    /// <summary>
    /// Unix registration of the display name search, sharing the Session.DisplayName column with
    /// Windows and X11.
    /// </summary>
    [PredicateKeyword("displayname", typeof(UnixAudit), "User Display Name", "displayname", "", true)]
    class UnixUserDisplayNamePredicateFactory : StringPredicateFactory
    {
        #region Internal Properties

        internal override Enum DbColumn
        {
            get { return Session.DisplayName; }
        }

        #endregion
        #region Public Properties

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        #endregion

        #region  Cloneable

        public override Object Clone()
        {
            UnixUserDisplayNamePredicateFactory clone = new UnixUserDisplayNamePredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion

    }

    /// <summary>
    /// The Unix account keyword reads Session.UnixName, whereas the Windows and X11 account
    /// keywords read Session.UserName.
    /// </summary>
    [PredicateKeyword("account", typeof(UnixAudit), "Account", "account", "", true)]
    class UnixAccountPredicateFactory : StringPredicateFactory
    {
        // Properties ==============================================================================================================
        #region Internal Properties

        internal override Enum DbColumn
        {
            // The same keyword maps to different columns per target type: "account" under
            // UnixAudit resolves here to UnixName.
            get { return Session.UnixName; }
        }

        #endregion
        #region Public Properties

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        #endregion

        #region  Cloneable

        public override Object Clone()
        {
            UnixAccountPredicateFactory clone = new UnixAccountPredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    [PredicateKeyword("account", typeof(WindowsAudit), "Account", "account", "", true)]
    class WindowsAccountPredicateFactory : StringPredicateFactory
    {
        #region Internal Properties

        internal override Enum DbColumn
        {
            // Windows and X11 accounts are searched in Session.UserName, not the UnixName column
            // used by the Unix account factory.
            get { return Session.UserName; }
        }

        #endregion
        #region Public Properties

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        #endregion

        #region  Cloneable

        public override Object Clone()
        {
            WindowsAccountPredicateFactory clone = new WindowsAccountPredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    [PredicateKeyword("account", typeof(X11Audit), "Account", "account", "", true)]
    class X11AccountPredicateFactory : StringPredicateFactory
    {
        #region Internal Properties

        internal override Enum DbColumn
        {
            get { return Session.UserName; }
        }

        #endregion
        #region Public Properties

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        #endregion

        #region  Cloneable

        public override Object Clone()
        {
            X11AccountPredicateFactory clone = new X11AccountPredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    // SYSCALL Predicates -------------------------------------------------------------------------
    #region Unix Syscall Predicates
    #region Search For Session Details
    public class UnixSyscallCommandPredicateFactory : StringPredicateFactory
    {
        // Properties ==============================================================================================================
        #region Internal Properties

        internal override Enum DbColumn
        {
            // Matches command text recorded in SyscallCommand as a plain string; this class has no
            // PredicateKeyword attribute, unlike the keyword-bound classes above it.
            get { return SyscallCommand.Command; }
        }

        #endregion
        #region Public Properties

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        #endregion

        #region  Cloneable
        // Cloneable Interface ---------------------------------------------------------------------------------------------
        public override Object Clone()
        {
            UnixSyscallCommandPredicateFactory clone = new UnixSyscallCommandPredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }
        #endregion
    }

    /// <summary>
    /// The "filename" keyword is registered with empty label, short name and help text, and with
    /// false as its final attribute argument, as the tty keywords also use.
    /// </summary>
    [PredicateKeyword("filename", typeof(UnixAudit), "", "", "", false)]
    public class UnixSyscallFileNamePredicateFactory : StringPredicateFactory
    {
        // Properties ==============================================================================================================
        #region Internal Properties

        internal override Enum DbColumn
        {
            // File names come from SyscallFilemon rows and are matched as plain strings without a
            // sub-query override.
            get { return SyscallFilemon.FileName; }
        }

        #endregion
        #region Public Properties

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        #endregion

        #region  Cloneable
        // Cloneable Interface ---------------------------------------------------------------------------------------------
        public override Object Clone()
        {
            UnixSyscallFileNamePredicateFactory clone = new UnixSyscallFileNamePredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }
        #endregion
    }

    #endregion
    #endregion

    #region Session Predicates

    /// <summary>
    /// Terminal names are read from Session.Tty; this and the other tty keywords pass false as the
    /// final attribute argument.
    /// </summary>
    [PredicateKeyword("tty", typeof(UnixAudit), "Tty", "tty", "", false)]
    class UnixTtyPredicateFactory : StringPredicateFactory
    {
        // Properties ==============================================================================================================
        #region Internal Properties

        internal override Enum DbColumn
        {
            get { return Session.Tty; }
        }

        #endregion
        #region Public Properties

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        #endregion

        #region  Cloneable

        public override Object Clone()
        {
            UnixTtyPredicateFactory clone = new UnixTtyPredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    /// <summary>
    /// Windows registration of the tty search, on the same Session.Tty column as the Unix one.
    /// </summary>
    [PredicateKeyword("tty", typeof(WindowsAudit), "Tty", "tty", "", false)]
    class WindowsTtyPredicateFactory : StringPredicateFactory
    {
        #region Internal Properties

        internal override Enum DbColumn
        {
            get { return Session.Tty; }
        }

        #endregion
        #region Public Properties

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        #endregion

        #region  Cloneable

        public override Object Clone()
        {
            WindowsTtyPredicateFactory clone = new WindowsTtyPredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    /// <summary>
    /// X11 registration of the tty search, the last of the three identical tty factories.
    /// </summary>
    [PredicateKeyword("tty", typeof(X11Audit), "Tty", "tty", "", false)]
    class X11TtyPredicateFactory : StringPredicateFactory
    {
        #region Internal Properties

        internal override Enum DbColumn
        {
            get { return Session.Tty; }
        }

        #endregion
        #region Public Properties

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        #endregion

        #region  Cloneable

        public override Object Clone()
        {
            // As with the other fixed-column factories here, copying base members is the whole
            // clone.
            X11TtyPredicateFactory clone = new X11TtyPredicateFactory();
            CloneBaseMembersTo(clone);

            return clone;
        }

        #endregion
    }

    #endregion          
}
