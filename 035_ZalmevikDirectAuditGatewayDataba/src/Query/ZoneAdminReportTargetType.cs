/*
 * Defines the zone admin report. The static constructor creates the User, Machine, ClientName,
 * Time and Activity descriptors once, and each instance binds them to AuditTrailEvent, Session or
 * TargetEnum. Parse produces a ZoneAdminReportTargetOutput by reading the ZoneAdminReportOutput
 * attribute and invoking the constructor of the class that attribute names.
 */
#region Using directives

using System;

using Zalmevik.DirectAudit.GatewayDatabase.Tables;

#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// The class named here needs a constructor taking (ZoneAdminReportTargetType, QueryRun.Output)
    /// and must be a ZoneAdminReportTargetOutput, or Parse returns null.
    /// </summary>
    [ZoneAdminReportOutput(typeof(ZoneAdminReportTargetOutput))]
    public class ZoneAdminReportTargetType : OutputFactory, System.ICloneable
    {
        public static readonly Property User;
        public static readonly Property Machine;
        public static readonly Property ClientName;
        public static readonly Property Time;
        public static readonly Property Activity;
        public static readonly Property Reason;


        public enum TargetEnum
        {
          Activity
        }

        /// <summary>
        /// Runs once before first use, so instances share these objects; Activity has the largest
        /// numeric argument in this class, 350.
        /// </summary>
        static ZoneAdminReportTargetType()
        {
            User = new Property("User", PropertyType.String, 200, true, false);
            Machine = new Property("Machine", PropertyType.String, 150, true, false);
            ClientName = new Property("Client Name", PropertyType.String, 150, true, false);
            Time = new Property("Time", PropertyType.DateTime, 150, true, false);
            Activity = new Property("Activity", PropertyType.String, 350, true, false);
        }

        /// <summary>
        /// User, Machine and Time come from AuditTrailEvent, ClientName comes from Session, and
        /// Activity comes from TargetEnum.
        /// </summary>
        public ZoneAdminReportTargetType()
        {
            AddProperty(User, AuditTrailEvent.Username);
            AddProperty(Machine, AuditTrailEvent.Machine);
            AddProperty(ClientName, Session.ClientName);
            AddProperty(Time, AuditTrailEvent.EventTime);
            AddProperty(Activity, TargetEnum.Activity);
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
        /// queryOutput. It returns null when the attribute or constructor is missing or the object
        /// is not a ZoneAdminReportTargetOutput.
        /// </summary>
        public override Output Parse(Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
        {
            ZoneAdminReportTargetOutput output = null;
            Type type = this.GetType();
            ZoneAdminReportOutputAttribute attr = (ZoneAdminReportOutputAttribute)System.Attribute.GetCustomAttribute(type, typeof(ZoneAdminReportOutputAttribute));

            if (attr != null)
            {
                // NonPublic is needed because the output constructor is protected internal; with
                // Public alone, the lookup would return null.
                System.Reflection.ConstructorInfo eventInfo = attr.Type.GetConstructor(
                     System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null,
                     new Type[] { type, typeof(Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output) }, null);

                if (eventInfo != null)
                    output = eventInfo.Invoke(new object[] { this, queryOutput }) as ZoneAdminReportTargetOutput;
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
