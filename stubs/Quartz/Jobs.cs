// Stand-in for Quartz.NET 2.x's IJob, IJobDetail, IJobExecutionContext, IJobListener, JobBuilder
// (synchronous 2.x API). A 2.x job runs inside an adapter job of the served Quartz 3.
extern alias QuartzServed;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Served = QuartzServed::Quartz;

namespace Quartz
{
    public interface IJob
    {
        void Execute(IJobExecutionContext context);
    }

    public interface IJobDetail
    {
        JobKey Key { get; }
        Type JobType { get; }
        JobDataMap JobDataMap { get; }
    }

    public interface IJobExecutionContext
    {
        IJobDetail JobDetail { get; }
        JobDataMap MergedJobDataMap { get; }
        DateTimeOffset FireTimeUtc { get; }
    }

    public interface IJobListener
    {
        string Name { get; }
        void JobToBeExecuted(IJobExecutionContext context);
        void JobExecutionVetoed(IJobExecutionContext context);
        void JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException);
    }

    public class JobBuilder
    {
        private JobKey m_key;
        private Type m_type;
        private JobDataMap m_data = new JobDataMap();

        public static JobBuilder Create() => new JobBuilder();

        public JobBuilder WithIdentity(string name, string group)
        {
            m_key = new JobKey(name, group);
            return this;
        }

        public JobBuilder OfType<T>() => OfType(typeof(T));

        public JobBuilder OfType(Type type)
        {
            m_type = type;
            return this;
        }

        public JobBuilder UsingJobData(JobDataMap data)
        {
            foreach (var kv in data)
                m_data[kv.Key] = kv.Value;
            return this;
        }

        public IJobDetail Build()
        {
            return new JobDetail(m_key ?? new JobKey(Guid.NewGuid().ToString("N"), null), m_type, m_data);
        }
    }

    internal class JobDetail : IJobDetail
    {
        internal const string JobTypeKey = "__Quartz2JobType";

        public JobDetail(JobKey key, Type type, JobDataMap data)
        {
            Key = key;
            JobType = type;
            JobDataMap = data;
        }

        public JobKey Key { get; private set; }
        public Type JobType { get; private set; }
        public JobDataMap JobDataMap { get; private set; }

        /// <summary>
        /// The served job: an adapter (non-concurrent when the 2.x job type says so) that finds the 2.x type in the data.
        /// </summary>
        internal Served.IJobDetail ToServed()
        {
            var data = new Served.JobDataMap();
            foreach (var kv in JobDataMap)
                data.Put(kv.Key, kv.Value);
            data.Put(JobTypeKey, JobType);
            Type adapter = JobType.GetCustomAttributes(typeof(DisallowConcurrentExecutionAttribute), true).Any()
                ? typeof(NonConcurrentJobAdapter) : typeof(JobAdapter);
            return Served.JobBuilder.Create(adapter).WithIdentity(Key.ToServed()).UsingJobData(data).StoreDurably(false).Build();
        }

        internal static IJobDetail FromServed(Served.IJobDetail detail)
        {
            if (detail == null)
                return null;
            var data = new JobDataMap();
            Type type = null;
            foreach (var kv in detail.JobDataMap)
            {
                if (kv.Key == JobTypeKey)
                    type = kv.Value as Type;
                else
                    data[kv.Key] = kv.Value;
            }
            return new JobDetail(JobKey.FromServed(detail.Key), type ?? detail.JobType, data);
        }
    }

    internal class JobExecutionContext : IJobExecutionContext
    {
        public JobExecutionContext(Served.IJobExecutionContext context)
        {
            JobDetail = Quartz.JobDetail.FromServed(context.JobDetail);
            MergedJobDataMap = new JobDataMap(context.MergedJobDataMap.Where(kv => kv.Key != Quartz.JobDetail.JobTypeKey).ToDictionary(kv => kv.Key, kv => kv.Value));
            FireTimeUtc = context.FireTimeUtc;
        }

        public IJobDetail JobDetail { get; private set; }
        public JobDataMap MergedJobDataMap { get; private set; }
        public DateTimeOffset FireTimeUtc { get; private set; }
    }

    internal class JobAdapter : Served.IJob
    {
        public Task Execute(Served.IJobExecutionContext context)
        {
            var type = (Type)context.MergedJobDataMap[JobDetail.JobTypeKey];
            var job = (IJob)Activator.CreateInstance(type, true);
            try
            {
                job.Execute(new JobExecutionContext(context));
            }
            catch (JobExecutionException ex)
            {
                throw new Served.JobExecutionException(ex.Message, ex);
            }
            return Task.CompletedTask;
        }
    }

    [Served.DisallowConcurrentExecution]
    internal class NonConcurrentJobAdapter : JobAdapter, Served.IJob
    {
    }

    internal class JobListenerAdapter : Served.IJobListener
    {
        public JobListenerAdapter(IJobListener listener)
        {
            Listener = listener;
        }

        public IJobListener Listener { get; private set; }

        public string Name => Listener.Name;

        public Task JobToBeExecuted(Served.IJobExecutionContext context, CancellationToken cancellationToken = default(CancellationToken))
        {
            Listener.JobToBeExecuted(new JobExecutionContext(context));
            return Task.CompletedTask;
        }

        public Task JobExecutionVetoed(Served.IJobExecutionContext context, CancellationToken cancellationToken = default(CancellationToken))
        {
            Listener.JobExecutionVetoed(new JobExecutionContext(context));
            return Task.CompletedTask;
        }

        public Task JobWasExecuted(Served.IJobExecutionContext context, Served.JobExecutionException jobException, CancellationToken cancellationToken = default(CancellationToken))
        {
            Listener.JobWasExecuted(new JobExecutionContext(context), jobException == null ? null : new JobExecutionException(jobException.Message, jobException));
            return Task.CompletedTask;
        }
    }
}
