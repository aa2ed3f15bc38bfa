/*
 * Maps time keywords of the audit query language to date-time database columns, one small factory
 * subclass per target type and column. Each subclass differs from its siblings only in the column
 * its DbColumn returns and the concrete type its Clone creates. The PredicateKeyword attribute,
 * where present, binds a keyword such as time, endtime, eventtime or inputcommandtime to a target
 * type such as WindowsAudit, X11Audit or UnixAudit. Parsing, SQL generation and cloning of shared
 * state are done by the DateTimePredicateFactory base class, which reads DbColumn.
 * DateTimeCustomeFormat holds the date-time pattern, which is its date part and time part joined
 * by a single space.
 */
using System;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// Date and time history predicate factory
    /// </summary>
    [PredicateKeyword("time", typeof(WindowsAudit), "Session Time", "time",
                        KeywordsDescription.Time)]
    internal class WindowsStartTimePredicateFactory : DateTimePredicateFactory
    {
        /// <summary>
        /// The time keyword on Windows targets filters on Session.StartTime, the same column the
        /// X11 and Unix time factories return.
        /// </summary>
        internal override Enum DbColumn
        {
            get
            {
                return Session.StartTime;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Clone builds a new instance of this exact subclass, so the copy keeps this DbColumn
        /// override and this type's attribute. CloneBaseMembersTo then copies the state held by the
        /// base classes onto it.
        /// </summary>
        public override object Clone()
        {
            WindowsStartTimePredicateFactory o = new WindowsStartTimePredicateFactory();
            // The copy must exist before base members can be written into it, so construction
            // comes first.
            CloneBaseMembersTo(o);
            return o;
        }

        #endregion
    }

    /// <summary>
    /// Date and time history predicate factory
    /// </summary>
    [PredicateKeyword("time", typeof(X11Audit), "Session Time", "time",
                        KeywordsDescription.Time)]
    internal class X11StartTimePredicateFactory : DateTimePredicateFactory
    {
        /// <summary>
        /// The time keyword on X11 targets uses Session.StartTime, so a time filter behaves the
        /// same for X11, Windows and Unix sessions.
        /// </summary>
        internal override Enum DbColumn
        {
            get
            {
                return Session.StartTime;
            }
        }

        #region ICloneable Members

        public override object Clone()
        {
            X11StartTimePredicateFactory o = new X11StartTimePredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }

        #endregion
    }

    /// <summary>
    /// Date and time history predicate factory
    /// </summary>
    public class PrivilegeTimePredicateFactory : DateTimePredicateFactory
    {
        /// <summary>
        /// No PredicateKeyword attribute is attached here, so this factory is not bound to a
        /// keyword by this file. It filters on AuditTrailEvent.EventTime, the column the eventtime
        /// factories below also use.
        /// </summary>
        internal override Enum DbColumn
        {
            get
            {
                return AuditTrailEvent.EventTime;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Returns a PrivilegeTimePredicateFactory rather than a base instance, so the copy still
        /// resolves DbColumn to AuditTrailEvent.EventTime.
        /// </summary>
        public override object Clone()
        {
            PrivilegeTimePredicateFactory o = new PrivilegeTimePredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }

        #endregion
    }

    /// <summary>
    /// Date and time history predicate factory
    /// </summary>
    [PredicateKeyword("time", typeof(UnixAudit), "Session Time", "time",
                        KeywordsDescription.Time)]
    internal class UnixStartTimePredicateFactory : DateTimePredicateFactory
    {
        /// <summary>
        /// The Unix time keyword uses the session start column, matching the Windows and X11
        /// factories.
        /// </summary>
        internal override Enum DbColumn
        {
            get
            {
                return Session.StartTime;
            }
        }

        #region ICloneable Members

        public override object Clone()
        {
            UnixStartTimePredicateFactory o = new UnixStartTimePredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }

        #endregion

    }

    /// <summary>
    /// Date and time history predicate factory
    /// </summary>
    [PredicateKeyword("endtime", typeof(UnixAudit), "Session End Time", "endtime",
                        KeywordsDescription.EndTime, false)]
    internal class UnixEndTimePredicateFactory : DateTimePredicateFactory
    {
        /// <summary>
        /// This is the only factory in this file that returns Session.EndTime. Its attribute passes
        /// an extra false argument that the time attributes do not.
        /// </summary>
        internal override Enum DbColumn
        {
            get
            {
                return Session.EndTime;
            }
        }

        #region ICloneable Members

        public override object Clone()
        {
            UnixEndTimePredicateFactory o = new UnixEndTimePredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }

        #endregion

    }

    /// <summary>
    /// UnixSyscallCommandTimePredicateFactory
    /// </summary>
    public class UnixSyscallCommandTimePredicateFactory : DateTimePredicateFactory
    {

        /// <summary>
        /// Command-capture filtering uses SyscallCommand.CapturedTime. No keyword attribute is
        /// attached here.
        /// </summary>
        internal override Enum DbColumn
        {
            get
            {
                return SyscallCommand.CapturedTime;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Clone
        /// </summary>
        public override object Clone()
        {
            UnixSyscallCommandTimePredicateFactory o = new UnixSyscallCommandTimePredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }

        #endregion
    }

    /// <summary>
    /// UnixSyscallFilemonTimePredicateFactory
    /// </summary>
    public class UnixSyscallFilemonTimePredicateFactory : DateTimePredicateFactory
    {

        /// <summary>
        /// File-monitor filtering uses SyscallFilemon.CapturedTime. It is a different table from
        /// the command-capture factory above, although both use a column named CapturedTime.
        /// </summary>
        internal override Enum DbColumn
        {
            get
            {
                return SyscallFilemon.CapturedTime;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Clone
        /// </summary>
        public override object Clone()
        {
            UnixSyscallFilemonTimePredicateFactory o = new UnixSyscallFilemonTimePredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }

        #endregion
    }

    /// <summary>
    /// Date time format constants
    /// </summary>
    public class DateTimeCustomeFormat
    {
        /// <summary>
        /// Date time format
        /// </summary>
        public const string Format = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Date part of the custom format
        /// </summary>
        public const string FormatDate = "yyyy-MM-dd";
        /// <summary>
        /// Time part of the custom format
        /// </summary>
        public const string FormatTime = "HH:mm:ss";
    }

    /// <summary>
    /// Date and time history predicate factory
    /// </summary>
    public class WashEventTimePredicateFactory : DateTimePredicateFactory
    {

        /// <summary>
        /// Wash event filtering uses WashEvent.SystemTime. No keyword attribute is attached.
        /// </summary>
        internal override Enum DbColumn
        {
            get
            {
                return WashEvent.SystemTime;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns>A new WashEventTimePredicateFactory object that is a copy of this instance</returns>
        public override object Clone()
        {
            WashEventTimePredicateFactory o = new WashEventTimePredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }

        #endregion

    }


    /// <summary>
    /// Date and time history predicate factory
    /// </summary>
    [PredicateKeyword("inputcommandtime", typeof(UnixAudit), "Unix Command Time", "inputcommandtime",
                KeywordsDescription.CommandTime)]
    public class UnixCommandTimePredicateFactory : DateTimePredicateFactory
    {
        /// <summary>
        /// The inputcommandtime keyword on Unix targets filters on Command.Time.
        /// </summary>
        internal override Enum DbColumn
        {
            get
            {
                return Command.Time;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Clone
        /// </summary>
        public override object Clone()
        {
            UnixCommandTimePredicateFactory o = new UnixCommandTimePredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }

        #endregion
    }

    /// <summary>
    /// Date and time history predicate factory
    /// </summary>
    public class UnixCommandTimePredicateFactoryForReports : DateTimePredicateFactory
    {
        /// <summary>
        /// Uses the same Command.Time column as UnixCommandTimePredicateFactory but carries no
        /// keyword attribute. Its own Clone keeps the copy as this report type.
        /// </summary>
        internal override Enum DbColumn
        {
            get
            {
                return Command.Time;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Clone
        /// </summary>
        public override object Clone()
        {
            UnixCommandTimePredicateFactoryForReports o = new UnixCommandTimePredicateFactoryForReports();
            CloneBaseMembersTo(o);
            return o;
        }

        #endregion
    }

    /// <summary>
    /// Date and time history predicate factory
    /// </summary>
    [PredicateKeyword("inputcommandtime", typeof(WindowsAudit), "Unix Command Time", "inputcommandtime",
                KeywordsDescription.CommandTime)]
    public class WindowsCommandTimePredicateFactory : DateTimePredicateFactory
    {
        /// <summary>
        /// Returns null, so no column is named for inputcommandtime on Windows targets. The enum
        /// and number predicates shown in this code turn a null DbColumn into the never-true clause
        /// 1=2.
        /// </summary>
        internal override Enum DbColumn
        {
            get
            {
                return null;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Clone
        /// </summary>
        public override object Clone()
        {
            WindowsCommandTimePredicateFactory o = new WindowsCommandTimePredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }

        #endregion
    }

    /// <summary>
    /// Date and time history predicate factory
    /// </summary>
    [PredicateKeyword("inputcommandtime", typeof(X11Audit), "Unix Command Time", "inputcommandtime",
                KeywordsDescription.CommandTime)]
    public class X11CommandTimePredicateFactory : DateTimePredicateFactory
    {
        /// <summary>
        /// Returns null for X11 targets in the same way as the Windows command-time factory, so no
        /// column backs this keyword for X11.
        /// </summary>
        internal override Enum DbColumn
        {
            get
            {
                return null;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Clone
        /// </summary>
        public override object Clone()
        {
            X11CommandTimePredicateFactory o = new X11CommandTimePredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }

        #endregion
    }

    /// <summary>
    /// Date and time history predicate factory
    /// </summary>
    [PredicateKeyword("eventtime", typeof(WindowsAudit), "Session Time", "time",
                        KeywordsDescription.Time)]
    internal class WindowsAuditEventTimePredicateFactory : DateTimePredicateFactory
    {
        /// <summary>
        /// The eventtime keyword on Windows filters on AuditTrailEvent.EventTime rather than a
        /// session column. It is therefore a per-event filter, unlike the time keyword's
        /// Session.StartTime.
        /// </summary>
        internal override Enum DbColumn
        {
            get
            {
                return AuditTrailEvent.EventTime;
            }
        }

        #region ICloneable Members

        public override object Clone()
        {
            WindowsAuditEventTimePredicateFactory o = new WindowsAuditEventTimePredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }

        #endregion
    }

    /// <summary>
    /// Date and time history predicate factory
    /// </summary>
    [PredicateKeyword("eventtime", typeof(X11Audit), "Session Time", "time",
                        KeywordsDescription.Time)]
    internal class X11AuditEventTimePredicateFactory : DateTimePredicateFactory
    {
        /// <summary>
        /// Same column as the Windows eventtime factory, registered for X11 targets.
        /// </summary>
        internal override Enum DbColumn
        {
            get
            {
                return AuditTrailEvent.EventTime;
            }
        }

        #region ICloneable Members

        public override object Clone()
        {
            X11AuditEventTimePredicateFactory o = new X11AuditEventTimePredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }

        #endregion
    }

    /// <summary>
    /// Date and time history predicate factory
    /// </summary>
    [PredicateKeyword("eventtime", typeof(UnixAudit), "Session Time", "time",
                        KeywordsDescription.Time)]
    internal class UnixAuditEventTimePredicateFactory : DateTimePredicateFactory
    {
        /// <summary>
        /// Same column as the Windows and X11 eventtime factories, registered for Unix targets.
        /// </summary>
        internal override Enum DbColumn
        {
            get
            {
                return AuditTrailEvent.EventTime;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Returns this concrete type so the copy keeps the UnixAudit eventtime binding and the
        /// AuditTrailEvent.EventTime column.
        /// </summary>
        public override object Clone()
        {
            UnixAuditEventTimePredicateFactory o = new UnixAuditEventTimePredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }

        #endregion
    }

}
