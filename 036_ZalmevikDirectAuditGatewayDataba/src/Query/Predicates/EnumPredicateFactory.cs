/*
 * Parses, renders and turns into SQL predicates that test a column against one member of an enum.
 * A concrete EnumPredicateFactory supplies the column, the enum type and an optional substitute
 * for NULL. EnumPredicate is built either by Populate, from text matching the equal or not-equal
 * pattern, or by Create, from a ready filter type and integer. It stores the member as an int,
 * turns it back into a name for ToAql, and builds an = or <> clause in GetWhereClause.
 * EnumExtension converts between names and integers, traces failures when running inside SQL
 * Server, and reports failures as AqlBadFormatException.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// Generic predicate factory that accepts a list of string options and converts them
    /// to enums
    /// </summary>
    [PredicateType(typeof(EnumPredicate))]
    public abstract class EnumPredicateFactory : PredicateFactory
    {
        #region Public Properties

        /// <summary>
        /// Enum type that query text is parsed against and that stored integers are named from.
        /// EnumPredicate copies it when constructed.
        /// </summary>
        public abstract Type TargetEnum
        {
            get;
        }

        /// <summary>
        /// Null means the column is compared as is. A non-null value wraps the column in
        /// ISNULL(column, value), so rows with NULL compare as that value. For example, with
        /// SessionStatus.None a NULL row is included by a != filter for any other status; a bare
        /// NULL &lt;&gt; comparison would not match it.
        /// </summary>
        public virtual object IfNullValue
        {
            get { return null; }
        }

        #endregion
    }

    /// <summary>
    /// Converts between enum member names and their integer values. Each failure ends in
    /// AqlBadFormatException at position 0, so callers only need to handle query-format errors.
    /// </summary>
    internal static class EnumExtension
    {
        /// <summary>
        /// Writes only when SqlContext.IsAvailable, that is, when running as CLR code inside SQL
        /// Server. Outside SQL Server the message is dropped. A context connection is opened and
        /// closed for each message.
        /// </summary>
        static void Trace(string message, Exception e)
        {
            // When in SQLCLR mode, we trace error.
            if (SqlContext.IsAvailable)
            {
                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();
                    SqlTrace.Trace(connection, "{0}\nReason: {1}", message, e.Message);
                }
            }
        }

        /// <summary>
        /// Enum.Parse accepts a member name or a numeric string, and is case-sensitive here. A
        /// numeric string is accepted even when no member has that value. ArgumentException also
        /// covers a null value, because ArgumentNullException derives from it. Both caught cases
        /// are traced and then replaced by a format error, which does not carry the original
        /// exception.
        /// </summary>
        public static int Parse(Type type, string value)
        {
            try
            {
                return (int)Enum.Parse(type, value);
            }
            catch (OverflowException exception)
            {
                Trace(string.Format("Unable to parse {0}", value), exception);
            }
            catch (ArgumentException exception)
            {
                Trace(string.Format("Unable to parse {0}", value), exception);
            }

            // Invalid enum value
            string error = string.Format("invalid enum '{0}'", value);
            throw new AqlBadFormatException(new AqlBadFormatError(0, error));
        }

        /// <summary>
        /// Enum.GetName returns null, not an exception, for a number with no member, so that case
        /// passes through. The ArgumentException path is taken for failures such as a type that is
        /// not an enum.
        /// </summary>
        public static string GetName(Type type, int value)
        {
            try
            {
                return Enum.GetName(type, value);
            }
            catch (ArgumentException exception)
            {
                Trace(string.Format("Unable to parse value {0}", value), exception);
            }

            // Invalid enum value
            string error = string.Format("invalid enum value '{0}'", value);
            throw new AqlBadFormatException(new AqlBadFormatError(0, error));
        }
    }

    /// <summary>
    /// Generic predicate that contains a list of enum values
    /// </summary>
    public class EnumPredicate : Predicate
    {
        #region Types

        /// <summary>
        /// Equals is the first member and so the field default. A predicate is Equals until
        /// Populate sees a not-equal pattern or Create sets another value.
        /// </summary>
        public enum FilterType
        {
            Equals,
            NotEquals,
        }

        #endregion

        #region Fields

        /// <summary>
        /// Copied from the factory at construction so parsing, rendering, merging and cloning all
        /// use one enum type.
        /// </summary>
        private Type m_targetEnum;
        private FilterType m_filterType;
        /// <summary>
        /// Enum member stored as its int value. It is 0 until Populate or Create sets it.
        /// </summary>
        private int m_target;

        #endregion

        #region Construction

        /// <summary>
        /// Only the enum type is taken from the factory here. The filter and the value come later
        /// from Populate or Create.
        /// </summary>
        internal EnumPredicate(EnumPredicateFactory factory)
            : base(factory)
        {
            m_targetEnum = factory.TargetEnum;
        }

        /// <summary>
        /// Builds a predicate without text parsing. The integer is stored as given and is not
        /// checked against TargetEnum.
        /// </summary>
        public static EnumPredicate Create(EnumPredicateFactory factory, FilterType filterType, Int32 enumValue)
        {
            EnumPredicate predicate = new EnumPredicate(factory);
            predicate.m_filterType = filterType;
            predicate.m_target = enumValue;
            return predicate;
        }

        #endregion

        #region Public Properties

        public new EnumPredicateFactory Factory
        {
            get { return (EnumPredicateFactory)base.Factory; }
        }

        public FilterType Type
        {
            get { return m_filterType; }
        }

        public int Value
        {
            get { return m_target; }
        }

        #endregion

        #region Operation Methods

        /// <summary>
        /// Tries the equal pattern first and the not-equal pattern only if that fails. Whichever
        /// matches, the named group "enum" supplies the text parsed into m_target. An input
        /// matching neither pattern throws.
        /// </summary>
        public override void Populate(string aqlPredicate)
        {
            bool match = false;

            Match enumMatch = Regex.Match(aqlPredicate, AqlRules.ENUM_EQUAL_PATTERN);
            if (enumMatch.Success)
            {
                match = true;
                string value = enumMatch.Groups["enum"].Value;
                m_target = EnumExtension.Parse(m_targetEnum, value);
                // Only for review status with =, the None member is rejected even though it
                // parses. So "= None" throws, while "!= None" reaches the not-equal branch and is
                // accepted.
                if (m_targetEnum == typeof(SessionStatus) && m_target == (int)SessionStatus.None)
                {
                    string error = string.Format("Invalid enum '{0}'", value);
                    throw new AqlBadFormatException(new AqlBadFormatError(0, error));
                }
            }
            else
            {
                enumMatch = Regex.Match(aqlPredicate, AqlRules.ENUM_NOTEQUAL_PATTERN);
                if (enumMatch.Success)
                {
                    match = true;
                    // Parsing happens before the filter type is set, so a bad name throws without
                    // changing m_filterType.
                    m_target = EnumExtension.Parse(m_targetEnum, enumMatch.Groups["enum"].Value);
                    m_filterType = FilterType.NotEquals;
                }
            }

            // check whether parsing is successful or not. exception if not.
            if (!match)
            {
                string error = string.Format("invalid predicate '{0}'", aqlPredicate);
                throw new AqlBadFormatException(new AqlBadFormatError(0, error));
            }
        }

        /// <summary>
        /// Builds "keyword op Name", with the keyword prefixed by the target keyword and a dot when
        /// fullName is true. For example, keyword state with NotEquals gives "state != " followed
        /// by the member name found for m_target.
        /// </summary>
        public override string ToAql(bool fullName)
        {
            string category = (fullName ? Factory.TargetKeyword + "." : string.Empty) + Factory.Keyword;
            string aql = string.Format("{0} {1} {2}", category, (m_filterType == FilterType.Equals ? "=" : "!="),
                    EnumExtension.GetName(m_targetEnum, m_target));

            return aql;
        }

        /// <summary>
        /// Only used in the UI, query string should be formatted in friendly way
        /// </summary>
        public override string ToAqlDisplayString(bool fullName)
        {
            return this.ToAql(fullName);
        }

        /// <summary>
        /// Two enum predicates merge only when filter type, stored integer and enum type are all
        /// equal. The factory keyword is not compared.
        /// </summary>
        public override bool CanMerge(Predicate predicate)
        {
            if (predicate is EnumPredicate)
            {
                EnumPredicate p = (EnumPredicate)predicate;
                return (m_filterType == p.m_filterType) && (m_target == p.m_target) &&
                    (m_targetEnum == p.m_targetEnum);
            }
            return false;
        }

        /// <summary>
        /// Builds "column = value" or "column &lt;&gt; value" from the stored integer, with the
        /// column wrapped in ISNULL when the factory gives IfNullValue. For example, a review
        /// factory with Equals yields an ISNULL over Status.State compared to the target.
        /// </summary>
        public override string GetWhereClause()
        {
            if (Factory.DbColumn != null)
            {
                string table = (Factory.IfNullValue == null) ? SqlHelper.Build(Factory.DbColumn) :
                    SqlHelper.Build("ISNULL(", Factory.DbColumn, ",", Factory.IfNullValue, ")");

                switch (m_filterType)
                {
                    case FilterType.Equals:
                        return SqlHelper.Build(table, "=", m_target);
                    case FilterType.NotEquals:
                        return SqlHelper.Build(table, "<>", m_target);
                }
            }

            // Reached when the factory has no column. The clause 1=2 never holds, so the predicate
            // matches no rows instead of failing.
            return "1=2";
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// The factory is cloned as well, so the copy does not share a factory instance with the
        /// original. The fields are then copied by CloneBaseMembersTo.
        /// </summary>
        public override object Clone()
        {
            EnumPredicateFactory newFactory = (EnumPredicateFactory)Factory.Clone();
            EnumPredicate newP = new EnumPredicate(newFactory);
            CloneBaseMembersTo(newP);
            return newP;
        }

        /// <summary>
        /// Base state is copied first, then the filter type, enum type and value, so the clone
        /// renders and builds SQL exactly as the original does.
        /// </summary>
        protected virtual void CloneBaseMembersTo(Predicate predicateClone)
        {
            base.CloneBaseMembersTo(predicateClone);
            EnumPredicate target = (EnumPredicate)predicateClone;
            target.m_filterType = this.m_filterType;
            target.m_targetEnum = this.m_targetEnum;
            target.m_target = this.m_target;
        }
        #endregion
    }

    #region Concrete Enum Predicate Factories

    /// <summary>
    /// Session state predicate factory
    /// </summary>
    [PredicateKeyword("state", typeof(WindowsAudit), "State", "state",
                        KeywordsDescription.State)]
    internal class WindowsStatePredicateFactory : EnumPredicateFactory
    {
        #region EnumPredicateManager Members

        /// <summary>
        /// State filters use Session.State with the State enum and no IfNullValue. Under SQL
        /// comparison, rows where the column is NULL match neither = nor &lt;&gt;.
        /// </summary>
        internal override Enum DbColumn
        {
            get { return Session.State; }
        }

        public override Type TargetEnum
        {
            get { return typeof(State); }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Creates the same concrete type so the copy keeps this column and enum mapping, then
        /// copies the base members.
        /// </summary>
        public override object Clone()
        {
            WindowsStatePredicateFactory o = new WindowsStatePredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }
        #endregion
    }

    /// <summary>
    /// Session state predicate factory
    /// </summary>
    [PredicateKeyword("state", typeof(X11Audit), "State", "state",
                        KeywordsDescription.State)]
    internal class X11StatePredicateFactory : EnumPredicateFactory
    {
        #region EnumPredicateManager Members

        internal override Enum DbColumn
        {
            get { return Session.State; }
        }

        public override Type TargetEnum
        {
            get { return typeof(State); }
        }

        #endregion

        #region ICloneable Members

        public override object Clone()
        {
            X11StatePredicateFactory o = new X11StatePredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }
        #endregion
    }

    /// <summary>
    /// Session state predicate factory
    /// </summary>
    [PredicateKeyword("state", typeof(UnixAudit), "State", "state",
                        KeywordsDescription.State)]
    internal class UnixStatePredicateFactory : EnumPredicateFactory
    {
        #region EnumPredicateManager Members

        internal override Enum DbColumn
        {
            get { return Session.State; }
        }

        public override Type TargetEnum
        {
            get { return typeof(State); }
        }

        #endregion

        #region ICloneable Members

        public override object Clone()
        {
            UnixStatePredicateFactory o = new UnixStatePredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }
        #endregion
    }

    /// <summary>
    /// Session review status predicate factory for Windows
    /// </summary>
    [PredicateKeyword("review", typeof(WindowsAudit), "Review Status", "review",
                        KeywordsDescription.Review)]
    internal class WindowsReviewPredicateFactory : EnumPredicateFactory
    {
        #region EnumPredicateManager Members

        /// <summary>
        /// Review filters read Status.State as SessionStatus. NULL is treated as
        /// SessionStatus.None, so sessions with no status row compare as None.
        /// </summary>
        internal override Enum DbColumn
        {
            get { return Status.State; }
        }

        public override Type TargetEnum
        {
            get { return typeof(SessionStatus); }
        }

        public override object IfNullValue
        {
            get { return SessionStatus.None; }
        }

        #endregion

        #region ICloneable Members

        public override object Clone()
        {
            WindowsReviewPredicateFactory o = new WindowsReviewPredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }
        #endregion
    }

    /// <summary>
    /// Session review status predicate factory for X11
    /// </summary>
    [PredicateKeyword("review", typeof(X11Audit), "Review Status", "review",
                        KeywordsDescription.Review)]
    internal class X11ReviewPredicateFactory : EnumPredicateFactory
    {
        #region EnumPredicateManager Members

        /// <summary>
        /// Same review mapping as the Windows factory, bound to X11 targets.
        /// </summary>
        internal override Enum DbColumn
        {
            get { return Status.State; }
        }

        public override Type TargetEnum
        {
            get { return typeof(SessionStatus); }
        }

        public override object IfNullValue
        {
            get { return SessionStatus.None; }
        }

        #endregion

        #region ICloneable Members

        public override object Clone()
        {
            X11ReviewPredicateFactory o = new X11ReviewPredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }
        #endregion
    }

    /// <summary>
    /// Session review status predicate factory for Unix
    /// </summary>
    [PredicateKeyword("review", typeof(UnixAudit), "Review Status", "review",
                        KeywordsDescription.Review)]
    internal class UnixReviewPredicateFactory : EnumPredicateFactory
    {
        #region EnumPredicateManager Members

        /// <summary>
        /// Same review mapping as the Windows and X11 factories, bound to Unix targets.
        /// </summary>
        internal override Enum DbColumn
        {
            get { return Status.State; }
        }

        public override Type TargetEnum
        {
            get { return typeof(SessionStatus); }
        }

        public override object IfNullValue
        {
            get { return SessionStatus.None; }
        }

        #endregion

        #region ICloneable Members

        public override object Clone()
        {
            UnixReviewPredicateFactory o = new UnixReviewPredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }
        #endregion
    }

    /// <summary>
    /// UnixSyscallFileAccessTypePredicateFactory
    /// </summary>
    [PredicateKeyword("accesstype", typeof(UnixAudit), "", "", "", false)]
    public class UnixSyscallFileAccessTypePredicateFactory : EnumPredicateFactory
    {
        /// <summary>
        /// File access filters read SyscallFilemon.AccessType as FileAccessType, and NULL compares
        /// as FileAccessType.None. The attribute gives empty display strings and an extra false
        /// argument.
        /// </summary>
        internal override Enum DbColumn
        {
            get { return SyscallFilemon.AccessType; }
        }

        public override Type TargetEnum
        {
            get { return typeof(FileAccessType); }
        }

        public override object IfNullValue
        {
            get { return FileAccessType.None; }
        }
        #region ICloneable Members

        /// <summary>
        /// Clone
        /// </summary>
        public override object Clone()
        {
            // A fresh instance of this type receives the base members, keeping the access-type
            // column and enum on the copy.
            UnixSyscallFileAccessTypePredicateFactory o = new UnixSyscallFileAccessTypePredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }

        #endregion
    }

    #endregion
}
