/*
 * Defines the MFA failure report. The static constructor creates five Property descriptors once,
 * and each instance binds them to AuditTrailEvent, BaseAuditTrailEvent or MFAFailureReportEnum.
 * Parse builds an MFAFailureReportTargetTypeOutput by reading the MFAFailureReportOutput attribute
 * and invoking the constructor of the class that attribute names.
 */
#region Using directives

using System;

using Zalmevik.DirectAudit.GatewayDatabase.Tables;

#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// The class named here needs a constructor taking (MFAFailureReportTargetType,
    /// QueryRun.Output) and must be an MFAFailureReportTargetTypeOutput, or Parse returns null.
    /// </summary>
    [MFAFailureReportOutput(typeof(MFAFailureReportTargetTypeOutput))]
    public class MFAFailureReportTargetType : OutputFactory, System.ICloneable
    {
        public static readonly Property User;
        public static readonly Property Machine;
        public static readonly Property Time;
        public static readonly Property Activity;
        public static readonly Property FailureReason;

        /// <summary>
        /// FailureDescription is the only key here and is bound to FailureReason.
        /// </summary>
        public enum MFAFailureReportEnum
        {
          FailureDescription
        }

        /// <summary>
        /// Runs once before the type is first used; FailureReason has the largest numeric argument
        /// in this class, 300.
        /// </summary>
        static MFAFailureReportTargetType()
        {
            User = new Property("User", PropertyType.String, 200, true, false);
            Machine = new Property("Machine", PropertyType.String, 150, true, false);
            Time = new Property("Time", PropertyType.DateTime, 150, true, false);
            Activity = new Property("Activity", PropertyType.String, 150, true, false);
            FailureReason = new Property("Failure Reason", PropertyType.String, 300, true, false);
        }

        /// <summary>
        /// Binds User, Machine and Time to AuditTrailEvent, Activity to
        /// BaseAuditTrailEvent.EventName, and FailureReason to the local enum.
        /// </summary>
        public MFAFailureReportTargetType()
        {
            AddProperty(User, AuditTrailEvent.Username);
            AddProperty(Machine, AuditTrailEvent.Machine);
            AddProperty(Time, AuditTrailEvent.EventTime);
            AddProperty(Activity, BaseAuditTrailEvent.EventName);
            AddProperty(FailureReason, MFAFailureReportEnum.FailureDescription);

        }


        public override string Name
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Returns a fresh empty array on each read, so this factory lists no columns of its own.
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
        /// Reads the attribute from the runtime type, finds a public or non-public instance
        /// constructor with parameters (that type, QueryRun.Output), and invokes it with this and
        /// queryOutput. It returns null if any step finds nothing or the cast fails.
        /// </summary>
        public override Output Parse(Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
        {
            MFAFailureReportTargetTypeOutput output = null;
            Type type = this.GetType();
            MFAFailureReportOutputAttribute attr = (MFAFailureReportOutputAttribute)System.Attribute.GetCustomAttribute(type, typeof(MFAFailureReportOutputAttribute));

            if (attr != null)
            {
                // NonPublic is needed because the output constructor is protected internal.
                System.Reflection.ConstructorInfo eventInfo = attr.Type.GetConstructor(
                     System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null,
                     new Type[] { type, typeof(Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output) }, null);

                if (eventInfo != null)
                    output = eventInfo.Invoke(new object[] { this, queryOutput }) as MFAFailureReportTargetTypeOutput;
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
