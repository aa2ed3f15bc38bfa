#region Using directives

using System;

using Zalmevik.DirectAudit.GatewayDatabase.Tables;

#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Output of the general audit event query (AuditEventGetEventV2). The short message and the
    /// result are not columns of the procedure: the client works them out from the format string,
    /// the parameters and the level, and stores them under this type's own enums.
    /// </summary>
    public class TargetEventType : OutputFactory, System.ICloneable
    {
        public static readonly Property User;
        public static readonly Property Machine;
        public static readonly Property Time;
        public static readonly Property Event;
        public static readonly Property Description;
        public static readonly Property Result;

        public enum EventDescription
        {
            TextShort
        }

        public enum AccessGrantedValue
        {
            Text
        }

        static TargetEventType()
        {
            User = new Property("User", PropertyType.String, 200, true, false);
            Machine = new Property("Machine", PropertyType.String, 150, true, false);
            Time = new Property("Time", PropertyType.DateTime, 150, true, false);
            Event = new Property("Event", PropertyType.String, 200, true, false);
            Description = new Property("Description", PropertyType.String, 350, true, true);
            Result = new Property("Result", PropertyType.String, 100, true, false);
        }

        public TargetEventType()
        {
            AddProperty(User, AuditTrailEvent.Username);
            AddProperty(Machine, AuditTrailEvent.Machine);
            AddProperty(Time, AuditTrailEvent.EventTime);
            AddProperty(Event, BaseAuditTrailEvent.EventName);
            AddProperty(Description, EventDescription.TextShort);
            AddProperty(Result, AccessGrantedValue.Text);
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
            return new TargetEventOutput(this, queryOutput);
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

    /// <summary>
    /// Row of the general audit event query, keyed by the event occurrence's unique id.
    /// </summary>
    public class TargetEventOutput : Output
    {
        protected internal TargetEventOutput(
            TargetEventType eventFactory,
            Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
            : base(eventFactory, queryOutput)
        { }

        protected override string InternalKey
        {
            get { return this[AuditTrailEvent.UniqueId].ToString(); }
        }
    }
}
