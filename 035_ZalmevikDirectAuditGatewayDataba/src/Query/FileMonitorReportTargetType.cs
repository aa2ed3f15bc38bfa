/*
 * Defines the file monitor report. The static constructor creates thirteen Property descriptors
 * once, and each instance binds them to SyscallFilemon members or to this class's TargetEnum.
 * Parse turns a QueryRun output into a FileMonitorReportTargetOutput by reading the
 * FileMonitorReportOutput attribute on the runtime type and invoking the constructor of the class
 * that attribute names.
 */
#region Using directives

using System;

using Zalmevik.DirectAudit.GatewayDatabase.Tables;

#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Parse takes the output class from this attribute; that class must offer a constructor taking
    /// (FileMonitorReportTargetType, QueryRun.Output) and must be a FileMonitorReportTargetOutput,
    /// or Parse returns null.
    /// </summary>
    [FileMonitorReportOutput(typeof(FileMonitorReportTargetOutput))]
    public class FileMonitorReportTargetType : OutputFactory, System.ICloneable
    {
        /// <summary>
        /// These descriptors are shared by every instance and are set exactly once, by the static
        /// constructor.
        /// </summary>
        public static readonly Property User;
        public static readonly Property Machine;
        public static readonly Property Time;
        public static readonly Property FileName;
        public static readonly Property Command;
        public static readonly Property RunAsUser;
        public static readonly Property SyscallName;
        public static readonly Property AccessType;
        public static readonly Property AccessStatus;
        public static readonly Property AccessStatusDetails;
        public static readonly Property WorkingDirectory;
        public static readonly Property ProcessId;
        public static readonly Property ParentProcessId;


        /// <summary>
        /// Keys for the three columns bound to this enum instead of to a SyscallFilemon member;
        /// each member is used once in the instance constructor.
        /// </summary>
        public enum TargetEnum
        {
          AccessType,
          AccessStatus,
          AccessStatusDetails
        }

        /// <summary>
        /// Runs once before first use of the type, so all instances share these Property objects.
        /// </summary>
        static FileMonitorReportTargetType()
        {
            User = new Property("User", PropertyType.String, 200, true, false);
            Machine = new Property("Machine", PropertyType.String, 150, true, false);
            Time = new Property("Time", PropertyType.DateTime, 150, true, false);
            // FileName is the only column in this class whose last flag is true; all the others
            // pass false.
            FileName = new Property("File Name", PropertyType.String, 200, true, true);
            Command = new Property("Command", PropertyType.String, 150, true, false);
            RunAsUser = new Property("Run As User", PropertyType.String, 200, true, false);
            // SyscallName, AccessType and AccessStatus use 100 as their numeric argument, while
            // AccessStatusDetails uses 200.
            SyscallName = new Property("System Call Name", PropertyType.String, 100, true, false);
            AccessType = new Property("Access Type", PropertyType.String, 100, true, false);
            AccessStatus = new Property("Access Status", PropertyType.String, 100, true, false);
            AccessStatusDetails = new Property("Access Status Details", PropertyType.String, 200, true, false);
            WorkingDirectory = new Property("Current Directory", PropertyType.String, 200, true, false);
            // ProcessId and ParentProcessId are the only Integer columns, and Time is the only
            // DateTime column.
            ProcessId = new Property("Process Id", PropertyType.Integer, 100, true, false);
            ParentProcessId = new Property("Parent Process Id", PropertyType.Integer, 100, true, false);
        }

        /// <summary>
        /// Binds each static property to its source: ten come from SyscallFilemon and three from
        /// TargetEnum.
        /// </summary>
        public FileMonitorReportTargetType()
        {
            AddProperty(User, SyscallFilemon.UserName);
            AddProperty(Machine, SyscallFilemon.MachineName);
            AddProperty(Time, SyscallFilemon.CapturedTime);
            AddProperty(FileName, SyscallFilemon.FileName);
            AddProperty(Command, SyscallFilemon.Command);
            AddProperty(RunAsUser, SyscallFilemon.EffectiveUserId);
            AddProperty(SyscallName, SyscallFilemon.SyscallName);
            // AccessType, AccessStatus and AccessStatusDetails are the three columns bound to
            // TargetEnum.
            AddProperty(AccessType, TargetEnum.AccessType);
            AddProperty(AccessStatus, TargetEnum.AccessStatus);
            AddProperty(AccessStatusDetails, TargetEnum.AccessStatusDetails);
            AddProperty(WorkingDirectory, SyscallFilemon.WorkingDirectory);
            AddProperty(ProcessId, SyscallFilemon.ProcessId);
            AddProperty(ParentProcessId, SyscallFilemon.ParentProcessId);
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
        /// Creates the typed output through reflection: it reads the attribute, looks up an
        /// instance constructor with parameters (runtime type, QueryRun.Output), and invokes it
        /// with this and queryOutput. It yields null if the attribute is absent, no constructor
        /// matches, or the object is not a FileMonitorReportTargetOutput.
        /// </summary>
        public override Output Parse(Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
        {
            FileMonitorReportTargetOutput output = null;
            // The runtime type is used, so a subclass drives both the attribute lookup and the
            // constructor's first parameter type.
            Type type = this.GetType();
            FileMonitorReportOutputAttribute attr = (FileMonitorReportOutputAttribute)System.Attribute.GetCustomAttribute(type, typeof(FileMonitorReportOutputAttribute));

            if (attr != null)
            {
                // NonPublic is needed because the output constructor is protected internal; a
                // Public-only lookup would return null.
                System.Reflection.ConstructorInfo eventInfo = attr.Type.GetConstructor(
                     System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null,
                     new Type[] { type, typeof(Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output) }, null);

                // If the output constructor throws, the exception arrives wrapped in a
                // TargetInvocationException.
                if (eventInfo != null)
                    output = eventInfo.Invoke(new object[] { this, queryOutput }) as FileMonitorReportTargetOutput;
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
