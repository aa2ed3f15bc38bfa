/*
 * Defines the privileged activity report. It has four Property descriptors, created once
 * statically and bound by each instance to Session members or TargetEnum. Parse creates a
 * PrivilegedActivityReportTargetOutput by reading the PrivilegedActivityReportOutput attribute and
 * invoking the constructor of the class that attribute names.
 */
#region Using directives

using System;

using Zalmevik.DirectAudit.GatewayDatabase.Tables;

#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// The named class needs a constructor taking (PrivilegedActivityReportTargetType,
    /// QueryRun.Output) and must be a PrivilegedActivityReportTargetOutput, or Parse returns null.
    /// </summary>
    [PrivilegedActivityReportOutput(typeof(PrivilegedActivityReportTargetOutput))]
    public class PrivilegedActivityReportTargetType : OutputFactory, System.ICloneable
    {
        public static readonly Property User;
        public static readonly Property Machine;
        public static readonly Property Time;
        public static readonly Property Activity;


        /// <summary>
        /// ActivityTime feeds the DateTime column Time, and Activity feeds the Activity column.
        /// </summary>
        public enum TargetEnum
        {
          ActivityTime, 
          Activity
        }

        /// <summary>
        /// Runs once before the type is first used; Activity has the largest numeric argument in
        /// this class, 300.
        /// </summary>
        static PrivilegedActivityReportTargetType()
        {
            User = new Property("User", PropertyType.String, 200, true, false);
            Machine = new Property("Machine", PropertyType.String, 150, true, false);
            Time = new Property("Time", PropertyType.DateTime, 150, true, false);
            Activity = new Property("Activity", PropertyType.String, 300, true, false);
        }

        /// <summary>
        /// User and Machine come from Session, while Time and Activity come from TargetEnum.
        /// </summary>
        public PrivilegedActivityReportTargetType()
        {
            AddProperty(User, Session.UserName);
            AddProperty(Machine, Session.MachineName);
            AddProperty(Time, TargetEnum.ActivityTime);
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
        /// queryOutput. It returns null if the attribute or constructor is missing or the cast
        /// fails.
        /// </summary>
        public override Output Parse(Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
        {
            PrivilegedActivityReportTargetOutput output = null;
            Type type = this.GetType();
            PrivilegedActivityReportOutputAttribute attr = (PrivilegedActivityReportOutputAttribute)System.Attribute.GetCustomAttribute(type, typeof(PrivilegedActivityReportOutputAttribute));

            if (attr != null)
            {
                // NonPublic is needed because the output constructor is protected internal.
                System.Reflection.ConstructorInfo eventInfo = attr.Type.GetConstructor(
                     System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null,
                     new Type[] { type, typeof(Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output) }, null);

                if (eventInfo != null)
                    output = eventInfo.Invoke(new object[] { this, queryOutput }) as PrivilegedActivityReportTargetOutput;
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
