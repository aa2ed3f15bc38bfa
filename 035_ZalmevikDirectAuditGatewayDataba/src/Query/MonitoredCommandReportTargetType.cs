/*
 * Defines the monitored command report. The static constructor creates eleven Property descriptors
 * once, and each instance binds them to SyscallCommand members or to this class's TargetEnum.
 * Parse converts a QueryRun output into a MonitoredCommandReportTargetOutput by reading the
 * MonitoredCommandReportOutput attribute on the runtime type and invoking the named class's
 * constructor.
 */
#region Using directives

using System;

using Zalmevik.DirectAudit.GatewayDatabase.Tables;

#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Parse takes the output class from here; that class needs a constructor taking
    /// (MonitoredCommandReportTargetType, QueryRun.Output) and must be a
    /// MonitoredCommandReportTargetOutput, or Parse returns null.
    /// </summary>
    [MonitoredCommandReportOutput(typeof(MonitoredCommandReportTargetOutput))]
    public class MonitoredCommandReportTargetType : OutputFactory, System.ICloneable
    {
        /// <summary>
        /// These descriptors are shared by all instances and are assigned once, in the static
        /// constructor.
        /// </summary>
        public static readonly Property User;
        public static readonly Property Machine;
        public static readonly Property Time;
        public static readonly Property Command;
        public static readonly Property Arguments;
        public static readonly Property RunAsUser;
        public static readonly Property AccessStatus;
        public static readonly Property AccessStatusDetails;
        public static readonly Property WorkingDirectory;
        public static readonly Property ProcessId;
        public static readonly Property ParentProcessId;


        /// <summary>
        /// Keys for the two access columns, which are bound here instead of to a SyscallCommand
        /// member.
        /// </summary>
        public enum TargetEnum
        {
          AccessStatus,
          AccessStatusDetails
        }

        /// <summary>
        /// Runs once before first use, so all instances share these Property objects.
        /// </summary>
        static MonitoredCommandReportTargetType()
        {
            User = new Property("User", PropertyType.String, 200, true, false);
            Machine = new Property("Machine", PropertyType.String, 150, true, false);
            Time = new Property("Time", PropertyType.DateTime, 150, true, false);
            // Command is labelled "Command" and Arguments "Command Arguments"; WorkingDirectory is
            // labelled "Current Directory".
            Command = new Property("Command", PropertyType.String, 150, true, false);
            Arguments = new Property("Command Arguments", PropertyType.String, 200, true, false);
            RunAsUser = new Property("Run As User", PropertyType.String, 200, true, false);
            AccessStatus = new Property("Access Status", PropertyType.String, 150, true, false);
            AccessStatusDetails = new Property("Access Status Details", PropertyType.String, 200, true, false);
            WorkingDirectory = new Property("Current Directory", PropertyType.String, 200, true, false);
            // ProcessId and ParentProcessId are the only Integer columns, and Time is the only
            // DateTime column.
            ProcessId = new Property("Process Id", PropertyType.Integer, 100, true, false);
            ParentProcessId = new Property("Parent Process Id", PropertyType.Integer, 100, true, false);
        }

        /// <summary>
        /// Binds nine properties to SyscallCommand members and the two access columns to
        /// TargetEnum.
        /// </summary>
        public MonitoredCommandReportTargetType()
        {
            AddProperty(User, SyscallCommand.UserName);
            AddProperty(Machine, SyscallCommand.MachineName);
            AddProperty(Time, SyscallCommand.CapturedTime);
            AddProperty(Command, SyscallCommand.Command);
            AddProperty(Arguments, SyscallCommand.Arguments);
            // RunAsUser is read from EffectiveUserId.
            AddProperty(RunAsUser, SyscallCommand.EffectiveUserId);
            AddProperty(AccessStatus, TargetEnum.AccessStatus);
            AddProperty(AccessStatusDetails, TargetEnum.AccessStatusDetails);
            AddProperty(WorkingDirectory, SyscallCommand.WorkingDirectory);
            AddProperty(ProcessId, SyscallCommand.ProcessId);
            AddProperty(ParentProcessId, SyscallCommand.ParentProcessId);
        }


        public override string Name
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Returns a fresh empty array on each read, so this factory lists no database columns of
        /// its own.
        /// </summary>
        protected internal override System.Enum[] DbColumns
        {
            get { return new System.Enum[] { }; }
        }

        protected internal override System.Enum SortColumn
        {
            get { throw new NotImplementedException(); }
        }

        protected internal override bool IsAscending
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Creates the typed output by reflection from the attribute and a constructor with
        /// parameters (runtime type, QueryRun.Output), passing this and queryOutput. It returns
        /// null when the attribute is missing, no constructor matches, or the result is not a
        /// MonitoredCommandReportTargetOutput.
        /// </summary>
        public override Output Parse(Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
        {
            MonitoredCommandReportTargetOutput output = null;
            // Because GetType returns the runtime type, a subclass is used both for the attribute
            // lookup and as the constructor's first parameter.
            Type type = this.GetType();
            MonitoredCommandReportOutputAttribute attr = (MonitoredCommandReportOutputAttribute)System.Attribute.GetCustomAttribute(type, typeof(MonitoredCommandReportOutputAttribute));

            if (attr != null)
            {
                // NonPublic is included because the output constructor is protected internal;
                // without it, the lookup finds nothing.
                System.Reflection.ConstructorInfo eventInfo = attr.Type.GetConstructor(
                     System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null,
                     new Type[] { type, typeof(Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output) }, null);

                // If the output constructor throws, the caller receives a
                // TargetInvocationException.
                if (eventInfo != null)
                    output = eventInfo.Invoke(new object[] { this, queryOutput }) as MonitoredCommandReportTargetOutput;
            }

            return output;
        }

        public override Object Clone()
        {
            throw new NotImplementedException();
        }

        Object System.ICloneable.Clone()
        {
            throw new NotImplementedException();
        }
    }
}
