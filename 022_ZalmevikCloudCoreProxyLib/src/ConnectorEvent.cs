using System;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// A health event the connector reports to the cloud (ICoreService.PostEvent). Events with the
    /// same registration id count as one.
    /// </summary>
    public abstract class ConnectorEvent
    {
        protected ConnectorEvent(ConnectorEventLevel level)
        {
            Level = level;
            Time = DateTime.UtcNow;
        }

        public ConnectorEventLevel Level { get; private set; }

        public DateTime Time { get; private set; }

        public string EventType
        {
            get { return GetType().Name; }
        }

        public abstract string GetRegistrationId();

        public virtual DataEntity ToDataEntity()
        {
            var entity = new DataEntity();
            entity.Set("EventType", EventType);
            entity.Set("Level", Level.ToString());
            entity.Set("Time", Time);
            entity.Set("ProxyId", Settings.ProxyId);
            return entity;
        }
    }

    /// <summary>
    /// The connector found no AD site name for its machine.
    /// </summary>
    public class SiteNameErrorEvent : ConnectorEvent
    {
        public SiteNameErrorEvent() : base(ConnectorEventLevel.Warning)
        {
        }

        public override string GetRegistrationId()
        {
            return EventType;
        }
    }

    /// <summary>
    /// A user's token groups attribute could not be read, so its groups were not enumerated.
    /// </summary>
    public class GroupsEnumerationErrorEvent : ConnectorEvent
    {
        public GroupsEnumerationErrorEvent(string sAMAccountName, string distinguishedName, string attributeName) : base(ConnectorEventLevel.Error)
        {
            SamAccountName = sAMAccountName;
            DistinguishedName = distinguishedName;
            AttributeName = attributeName;
        }

        public string SamAccountName { get; private set; }
        public string DistinguishedName { get; private set; }
        public string AttributeName { get; private set; }

        public override string GetRegistrationId()
        {
            return SamAccountName;
        }

        public override DataEntity ToDataEntity()
        {
            var entity = base.ToDataEntity();
            entity.Set("sAMAccountName", SamAccountName);
            entity.Set("DistinguishedName", DistinguishedName);
            entity.Set("AttributeName", AttributeName);
            return entity;
        }
    }
}
