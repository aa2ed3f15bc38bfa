/*
 * Defines the command detail report. The static constructor creates twelve Property descriptors
 * once, and each new instance binds them to SyscallCommand members, Command.Command, or this
 * class's TargetEnum. Parse turns a QueryRun output into a CommandDetailReportTargetOutput without
 * naming that class directly: it reads the CommandDetailReportOutput attribute on the runtime type
 * and calls the constructor that the attribute points to.
 */
#region Using directives

using System;

using Zalmevik.DirectAudit.GatewayDatabase.Tables;

#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Parse reads this attribute to choose the output class; any type named here needs a
    /// constructor taking (CommandDetailReportTargetType, QueryRun.Output) and must be a
    /// CommandDetailReportTargetOutput, or Parse returns null.
    /// </summary>
    [CommandDetailReportOutput(typeof(CommandDetailReportTargetOutput))]
    public class CommandDetailReportTargetType : OutputFactory, System.ICloneable
    {
        /// <summary>
        /// These descriptors are shared by every instance and are assigned only once, in the static
        /// constructor.
        /// </summary>
        public static readonly Property User;
        public static readonly Property Machine;
        public static readonly Property Time;
        public static readonly Property EnteredCommand;
        public static readonly Property ExecutedCommand;
        public static readonly Property Arguments;
        public static readonly Property RunAsUser;
        public static readonly Property AccessStatus;
        public static readonly Property AccessStatusDetails;
        public static readonly Property WorkingDirectory;
        public static readonly Property ProcessId;
        public static readonly Property ParentProcessId;


        /// <summary>
        /// Keys for the three columns bound to this enum rather than to a SyscallCommand or Command
        /// member; each member is used once in the instance constructor.
        /// </summary>
        public enum TargetEnum
        {
          ExecutedCommand,
          AccessStatus,
          AccessStatusDetails
        }

        /// <summary>
        /// Runs once before the type is first used, so all instances share the same Property
        /// objects.
        /// </summary>
        static CommandDetailReportTargetType()
        {
            // Labels do not always match the field names; WorkingDirectory, for example, is
            // labelled "Current Directory". Every column here passes true, false as its two flags.
            User = new Property("User", PropertyType.String, 200, true, false);
            Machine = new Property("Machine", PropertyType.String, 150, true, false);
            Time = new Property("Time", PropertyType.DateTime, 150, true, false);
            EnteredCommand = new Property("Entered Command", PropertyType.String, 150, true, false);
            ExecutedCommand = new Property("Executed Command", PropertyType.String, 150, true, false);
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
        /// Binds each static property to its data source, taking most of them from SyscallCommand.
        /// </summary>
        public CommandDetailReportTargetType()
        {
            AddProperty(User, SyscallCommand.UserName);
            AddProperty(Machine, SyscallCommand.MachineName);
            AddProperty(Time, SyscallCommand.CapturedTime);
            // EnteredCommand is the only binding taken from the Command source rather than from
            // SyscallCommand or TargetEnum.
            AddProperty(EnteredCommand, Command.Command);
            AddProperty(ExecutedCommand, TargetEnum.ExecutedCommand);
            AddProperty(Arguments, SyscallCommand.Arguments);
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
        /// Builds the typed output by reflection: it reads the attribute, finds an instance
        /// constructor with parameters (runtime type, QueryRun.Output), and invokes it with this
        /// and queryOutput. It returns null when the attribute is missing, no constructor matches,
        /// or the object is not a CommandDetailReportTargetOutput.
        /// </summary>
        public override Output Parse(Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
        {
            CommandDetailReportTargetOutput output = null;
            // GetType yields the runtime type, so a subclass is used both for the attribute lookup
            // and as the constructor's first parameter type.
            Type type = this.GetType();
            CommandDetailReportOutputAttribute attr = (CommandDetailReportOutputAttribute)System.Attribute.GetCustomAttribute(type, typeof(CommandDetailReportOutputAttribute));

            if (attr != null)
            {
                // NonPublic is required because the output constructor is protected internal; with
                // Public alone, the lookup would find nothing.
                System.Reflection.ConstructorInfo eventInfo = attr.Type.GetConstructor(
                     System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null,
                     new Type[] { type, typeof(Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output) }, null);

                // An exception thrown inside the output constructor reaches the caller wrapped in
                // a TargetInvocationException.
                if (eventInfo != null)
                    output = eventInfo.Invoke(new object[] { this, queryOutput }) as CommandDetailReportTargetOutput;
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
