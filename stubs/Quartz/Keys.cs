// Stand-in for Quartz.NET 2.x's JobKey, TriggerKey, JobDataMap, JobExecutionException and
// DisallowConcurrentExecutionAttribute (synchronous 2.x API), mapped onto the served Quartz 3.
extern alias QuartzServed;
using System;
using System.Collections.Generic;
using Served = QuartzServed::Quartz;

namespace Quartz
{
    public sealed class JobKey : IEquatable<JobKey>
    {
        public JobKey(string name, string group)
        {
            Name = name;
            Group = group ?? Served.SchedulerConstants.DefaultGroup;
        }

        public string Name { get; private set; }
        public string Group { get; private set; }

        internal Served.JobKey ToServed() => new Served.JobKey(Name, Group);
        internal static JobKey FromServed(Served.JobKey key) => key == null ? null : new JobKey(key.Name, key.Group);

        public bool Equals(JobKey other) => other != null && other.Name == Name && other.Group == Group;
        public override bool Equals(object obj) => Equals(obj as JobKey);
        public override int GetHashCode() => (Group + "." + Name).GetHashCode();
        public override string ToString() => Group + "." + Name;
    }

    public sealed class TriggerKey
    {
        public TriggerKey(string name, string group)
        {
            Name = name;
            Group = group ?? Served.SchedulerConstants.DefaultGroup;
        }

        public string Name { get; private set; }
        public string Group { get; private set; }

        internal Served.TriggerKey ToServed() => new Served.TriggerKey(Name, Group);
        public override string ToString() => Group + "." + Name;
    }

    /// <summary>
    /// The job's data: any objects by name (the in-memory store keeps them as they are).
    /// </summary>
    public class JobDataMap : Dictionary<string, object>
    {
        public JobDataMap() { }

        public JobDataMap(IDictionary<string, object> values) : base(values) { }

        public new object this[string key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
            set { base[key] = value; }
        }
    }

    public class JobExecutionException : Exception
    {
        public JobExecutionException() { }
        public JobExecutionException(string message) : base(message) { }
        public JobExecutionException(string message, Exception cause) : base(message, cause) { }
        public JobExecutionException(Exception cause) : base(cause?.Message, cause) { }
    }

    /// <summary>
    /// A job class so marked never runs twice at the same time for one job key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class DisallowConcurrentExecutionAttribute : Attribute
    {
    }
}
