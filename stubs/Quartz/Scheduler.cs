// Stand-in for Quartz.NET 2.x's IScheduler, IListenerManager, ISchedulerFactory and
// StdSchedulerFactory / GroupMatcher (synchronous 2.x API): each call waits on the served Quartz 3.
extern alias QuartzServed;
using System;
using System.Collections.Generic;
using System.Linq;
using Served = QuartzServed::Quartz;

namespace Quartz
{
    public interface ISchedulerFactory
    {
        IScheduler GetScheduler();
    }

    public interface IListenerManager
    {
        void AddJobListener(IJobListener listener);
        IJobListener GetJobListener(string name);
    }

    public interface IScheduler
    {
        bool IsShutdown { get; }
        IListenerManager ListenerManager { get; }
        void Start();
        void Shutdown(bool waitForJobsToComplete);
        DateTimeOffset ScheduleJob(IJobDetail jobDetail, ITrigger trigger);
        bool UnscheduleJob(TriggerKey triggerKey);
        bool DeleteJobs(IList<JobKey> jobKeys);
        IList<IJobExecutionContext> GetCurrentlyExecutingJobs();
        IList<string> GetJobGroupNames();
        IList<JobKey> GetJobKeys(Impl.Matchers.GroupMatcher<JobKey> matcher);
        IJobDetail GetJobDetail(JobKey jobKey);
        ITrigger GetTrigger(TriggerKey triggerKey);
    }

    internal class Scheduler : IScheduler, IListenerManager
    {
        private readonly Served.IScheduler m_served;

        public Scheduler(Served.IScheduler served)
        {
            m_served = served;
        }

        public bool IsShutdown => m_served.IsShutdown;

        public IListenerManager ListenerManager => this;

        public void Start() => m_served.Start().GetAwaiter().GetResult();

        public void Shutdown(bool waitForJobsToComplete) => m_served.Shutdown(waitForJobsToComplete).GetAwaiter().GetResult();

        public DateTimeOffset ScheduleJob(IJobDetail jobDetail, ITrigger trigger)
        {
            return m_served.ScheduleJob(((JobDetail)jobDetail).ToServed(), ((Trigger)trigger).Served).GetAwaiter().GetResult();
        }

        public bool UnscheduleJob(TriggerKey triggerKey) => m_served.UnscheduleJob(triggerKey.ToServed()).GetAwaiter().GetResult();

        public bool DeleteJobs(IList<JobKey> jobKeys)
        {
            return m_served.DeleteJobs(jobKeys.Select(k => k.ToServed()).ToList()).GetAwaiter().GetResult();
        }

        public IList<IJobExecutionContext> GetCurrentlyExecutingJobs()
        {
            return m_served.GetCurrentlyExecutingJobs().GetAwaiter().GetResult().Select(c => (IJobExecutionContext)new JobExecutionContext(c)).ToList();
        }

        public IList<string> GetJobGroupNames() => m_served.GetJobGroupNames().GetAwaiter().GetResult().ToList();

        public IList<JobKey> GetJobKeys(Impl.Matchers.GroupMatcher<JobKey> matcher)
        {
            var served = Served.Impl.Matchers.GroupMatcher<Served.JobKey>.GroupEquals(matcher.CompareToValue);
            return m_served.GetJobKeys(served).GetAwaiter().GetResult().Select(JobKey.FromServed).ToList();
        }

        public ITrigger GetTrigger(TriggerKey triggerKey)
        {
            var served = m_served.GetTrigger(triggerKey.ToServed()).GetAwaiter().GetResult();
            return served == null ? null : new Trigger(triggerKey, served);
        }

        public IJobDetail GetJobDetail(JobKey jobKey) => JobDetail.FromServed(m_served.GetJobDetail(jobKey.ToServed()).GetAwaiter().GetResult());

        public void AddJobListener(IJobListener listener) => m_served.ListenerManager.AddJobListener(new JobListenerAdapter(listener));

        /// <summary>
        /// Null when no listener has that name (Quartz 3 throws instead).
        /// </summary>
        public IJobListener GetJobListener(string name)
        {
            return m_served.ListenerManager.GetJobListeners().OfType<JobListenerAdapter>().FirstOrDefault(l => l.Name == name)?.Listener;
        }
    }
}

namespace Quartz.Impl
{
    /// <summary>
    /// Hands out the process' default scheduler (one per scheduler name, as in Quartz).
    /// </summary>
    public class StdSchedulerFactory : ISchedulerFactory
    {
        public IScheduler GetScheduler()
        {
            return new Scheduler(new Served.Impl.StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult());
        }
    }
}

namespace Quartz.Impl.Matchers
{
    public class GroupMatcher<TKey>
    {
        private GroupMatcher(string value)
        {
            CompareToValue = value;
        }

        public string CompareToValue { get; private set; }

        public static GroupMatcher<TKey> GroupEquals(string compareTo) => new GroupMatcher<TKey>(compareTo);
    }
}
