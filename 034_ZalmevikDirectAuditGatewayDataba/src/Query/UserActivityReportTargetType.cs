#region Using directives

using System;

using Zalmevik.DirectAudit.GatewayDatabase.Tables;

#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Output factory of the user activity report (rows of UserActivityReportEventGet): the user,
    /// the machine, the activity time and the activity message the client builds from the event.
    /// </summary>
    [UserActivityReportOutput(typeof(UserActivityReportTargetOutput))]
    public class UserActivityReportTargetType : OutputFactory, System.ICloneable
    {
        public static readonly Property User;
        public static readonly Property Machine;
        public static readonly Property Time;
        public static readonly Property Activity;

        public enum UserActivityReportTargetEnum
        {
            StartTime,
            EventMsg
        }

        static UserActivityReportTargetType()
        {
            User = new Property("User", PropertyType.String, 200, true, false);
            Machine = new Property("Machine", PropertyType.String, 150, true, false);
            Time = new Property("Time", PropertyType.DateTime, 150, true, false);
            Activity = new Property("Activity", PropertyType.String, 350, true, false);
        }

        public UserActivityReportTargetType()
        {
            AddProperty(User, Session.UserName);
            AddProperty(Machine, Session.MachineName);
            AddProperty(Time, UserActivityReportTargetEnum.StartTime);
            AddProperty(Activity, UserActivityReportTargetEnum.EventMsg);
        }

        public override string Name
        {
            get { throw new NotImplementedException(); }
        }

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

        public override Output Parse(Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
        {
            UserActivityReportTargetOutput output = null;
            Type type = this.GetType();
            UserActivityReportOutputAttribute attr = (UserActivityReportOutputAttribute)System.Attribute.GetCustomAttribute(type, typeof(UserActivityReportOutputAttribute));

            if (attr != null)
            {
                System.Reflection.ConstructorInfo eventInfo = attr.Type.GetConstructor(
                     System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null,
                     new Type[] { type, typeof(Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output) }, null);

                if (eventInfo != null)
                    output = eventInfo.Invoke(new object[] { this, queryOutput }) as UserActivityReportTargetOutput;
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
