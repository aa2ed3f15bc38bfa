using System;
using System.Threading;
using Quartz.Impl;
using System.Collections.Generic;
using Quartz;
using Quartz.Impl.Matchers;

namespace Zalmevik.Dravonex.Helpers.Quartz
{
    /// <summary>
    /// BackgroundJobManager
    /// </summary>
    public class BackgroundJobManager : IDisposable
    {
        /// <summary>
        /// Receives the manager's token, which is cancelled when the manager is disposed.
        /// </summary>
        public delegate void TimedCancellableJobDelegate(CancellationToken cancelToken);

        public delegate void TimedJobDelegate();

        IScheduler m_scheduler;
        readonly bool m_ignoreMisFiresForRecurringJobs;
        readonly string m_groupName;
        readonly CancellationTokenSource m_cancellation;

        IList<JobKey> m_jobKeyList = new List<JobKey>();

        internal const string TimedJobCallbackPropName = "TimedJobCallback";

        internal const string TimedJobCancellationTokenPropName = "TimedJobCancellationToken";

        bool m_disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundJobManager"/> class. 
        /// </summary>
        /// <remarks>
        /// Each instance of this class needs to pass a unique name The use only uses the default quartz scheduler
        /// </remarks>
        /// <param name="scheduler">Quartz scheduler</param>
        /// <param name="name">unique group name per instantiation</param>
        public BackgroundJobManager(IScheduler scheduler, string name)
            : this(scheduler, name, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundJobManager"/> class. 
        /// </summary>
        /// <remarks>
        /// Each instance of this class needs to pass a unique name The use only uses the default quartz scheduler
        /// </remarks>
        /// <param name="scheduler">Quartz scheduler</param>
        /// <param name="name">unique group name per instantiation</param>
        /// <param name="ignoreMisFiresForRecurringJobs">If set to ture, ignore the missing firing in recurring jobs</param>
        public BackgroundJobManager(IScheduler scheduler, string name, bool ignoreMisFiresForRecurringJobs)
            : this(scheduler, name, ignoreMisFiresForRecurringJobs, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundJobManager"/> class. 
        /// </summary>
        /// <remarks>
        /// Each instance of this class needs to pass a unique name The use only uses the default quartz scheduler
        /// </remarks>
        /// <param name="scheduler">Quartz scheduler</param>
        /// <param name="name">unique group name per instantiation</param>
        /// <param name="ignoreMisFiresForRecurringJobs">If set to true, ignore the missing firing in recurring jobs</param>
        /// <param name="cancellationTokenSource">Specify an external cancellation token if needed</param>
        public BackgroundJobManager(IScheduler scheduler, string name, bool ignoreMisFiresForRecurringJobs, CancellationTokenSource cancellationTokenSource)
        {
            this.m_scheduler = scheduler;
            this.m_ignoreMisFiresForRecurringJobs = ignoreMisFiresForRecurringJobs;
            // The group is derived from the name, e.g. "Import" gives "Import_group". Two managers
            // built with the same name share a group and can stop each other's jobs.
            this.m_groupName = string.Format("{0}_group", name);

            // The listener is registered once per scheduler under a fixed name. Later managers on
            // the same scheduler find it and reuse it.
            if (this.m_scheduler.ListenerManager.GetJobListener(DefaultJobListner.ListnerName) == null)
            {
                this.m_scheduler.ListenerManager.AddJobListener(new DefaultJobListner());
            }

            // Disposing cancels this source even when it was passed in, so every holder of an
            // external source sees cancellation when any manager sharing it is disposed.
            this.m_cancellation = (cancellationTokenSource == null) ? new CancellationTokenSource() : cancellationTokenSource;
        }

        /// <summary>
        /// Stop a recurring job that was scheduled using <see cref="AddInfiniteJob"/>
        /// </summary>
        /// <param name="jobName">Existing job name</param>
        /// <param name="jobGroup">
        /// Job group. Same group as the one passed in <see cref="AddInfiniteJob"/>.
        /// If <c>null</c> is passed, the group name is derived from m_groupName.
        /// </param>
        public void StopJob(string jobName, string jobGroup = null)
        {
            if (!this.m_scheduler.IsShutdown)
            {
                // Only the trigger is unscheduled. It works by job name because every add method
                // gives the trigger the same name and group as its job. The key stays in
                // m_jobKeyList, so Dispose still passes it to DeleteJobs.
                m_scheduler.UnscheduleJob(new TriggerKey(jobName, jobGroup ?? this.m_groupName));
            }
        }

        /// <summary>
        /// Adds an infinitely repeating job
        /// </summary>
        /// <param name="jobName">Job name</param>
        /// <param name="repeatInterval">Repeat interval</param>
        /// <param name="callback">Method to invoke after each repeatInterval starting at the time that the job is created.</param>
        /// <param name="jobGroup">If <c>null</c>, the job is added to a group that was configured in the constructor</param>
        public void AddInfiniteJob(string jobName, TimeSpan repeatInterval, TimedJobDelegate callback, string jobGroup = null)
        {
            // Starts immediately: the first fire is due at once, then one fires every
            // repeatInterval.
            this.AddInfiniteJob(jobName, repeatInterval, DateTime.UtcNow, callback, jobGroup);
        }

        /// <summary>
        /// Adds an infinitely repeating job
        /// </summary>
        /// <param name="jobName">Job name</param>
        /// <param name="repeatInterval">Repeat interval</param>
        /// <param name="jobData">Call back method to invoke after each repeatInterval starting at the time that the job is created.</param>
        /// <param name="jobGroup">If <c>null</c>, the job is added to a group that was configured in the constructor</param>
        public void AddInfiniteJob<T>(string jobName, TimeSpan repeatInterval, JobDataMap jobData = null, string jobGroup = null, DateTime? startAt = null)
        {
            if (!this.m_scheduler.IsShutdown)
            {
                // ToUniversalTime treats a DateTime of Unspecified kind as local, so callers must
                // pass UTC or local values, never UTC marked Unspecified.
                var trigger = TriggerBuilder.Create()
                     .WithIdentity(jobName, jobGroup ?? this.m_groupName).StartAt((startAt.HasValue ? startAt.Value.ToUniversalTime() : DateTime.UtcNow))
                     .WithSimpleSchedule(x =>
                     {
                         var builder = x.WithInterval(repeatInterval)
                             .RepeatForever();

                         if (this.m_ignoreMisFiresForRecurringJobs)
                         {
                             // After a misfire the trigger skips the missed fires and waits for
                             // the next scheduled time, instead of firing at once to catch up.
                             builder.WithMisfireHandlingInstructionNextWithRemainingCount();
                         }
                     }).Build();

                var jobBuilder = JobBuilder.Create()
                    .WithIdentity(jobName, jobGroup ?? this.m_groupName)
                    .OfType<T>();

                if (jobData != null)
                {
                    jobBuilder = jobBuilder.UsingJobData(jobData);
                }

                var jobDetail = jobBuilder.Build();

                this.m_scheduler.ScheduleJob(jobDetail, trigger);
                // The key is recorded only after ScheduleJob succeeds. If the scheduler rejects a
                // duplicate name it throws before this line, and the list stays unchanged.
                this.m_jobKeyList.Add(jobDetail.Key);
            }
        }

        /// <summary>
        /// Adds an infinitely repeating job that starts at a specified date
        /// </summary>
        /// <param name="jobName">Job name</param>
        /// <param name="repeatInterval">Repeat interval</param>
        /// <param name="startAt">The date time at which the job should start repeating</param>
        /// <param name="callback">Method to invoke after each repeatInterval starting at the time that the job is created.</param>
        /// <param name="jobGroup">If <c>null</c>, the job is added to a group that was configured in the constructor</param>
        public void AddInfiniteJob(string jobName, TimeSpan repeatInterval, DateTime startAt, TimedJobDelegate callback, string jobGroup = null)
        {
            this.InternalAddInfiniteJob(jobName, repeatInterval, startAt, callback, jobGroup);
        }

        /// <summary>
        /// Adds an infinitely repeating job that starts at a specified date
        /// </summary>
        /// <param name="jobName">Job name</param>
        /// <param name="repeatInterval">Repeat interval</param>
        /// <param name="startAt">The date time at which the job should start repeating</param>
        /// <param name="callback">Method to invoke after each repeatInterval starting at the time that the job is created.</param>
        /// <param name="jobGroup">If <c>null</c>, the job is added to a group that was configured in the constructor</param>
        public void AddInfiniteJob(string jobName, TimeSpan repeatInterval, DateTime startAt, TimedCancellableJobDelegate callback, string jobGroup = null)
        {
            this.InternalAddInfiniteJob(jobName, repeatInterval, startAt, callback, jobGroup);
        }

        void InternalAddInfiniteJob(string jobName, TimeSpan repeatInterval, DateTime startAt, object callback, string jobGroup = null)
        {
            if (!this.m_scheduler.IsShutdown)
            {
                var trigger = TriggerBuilder.Create()
                    .WithIdentity(jobName, jobGroup ?? this.m_groupName).StartAt(startAt.ToUniversalTime())
                    .WithSimpleSchedule(x =>
                    {
                        var builder = x.WithInterval(repeatInterval).RepeatForever();

                        if (this.m_ignoreMisFiresForRecurringJobs)
                        {
                            builder.WithMisfireHandlingInstructionNextWithRemainingCount();
                        }

                    }).Build();

                // The callback and token travel in the job data under the internal key constants.
                // Code that reads them must use the same constants.
                var dataMap = new JobDataMap
                {
                    { TimedJobCallbackPropName, callback },
                    { TimedJobCancellationTokenPropName, this.m_cancellation.Token }
                };

                var jobDetail = JobBuilder.Create().
                    WithIdentity(jobName, jobGroup ?? this.m_groupName).
                    UsingJobData(dataMap).
                    OfType<NoOpJob>().
                    Build();

                this.m_scheduler.ScheduleJob(jobDetail, trigger);
                // Dispose deletes only the keys recorded here, so jobs added by other managers on
                // the same scheduler survive it.
                this.m_jobKeyList.Add(jobDetail.Key);
            }
        }

        /// <summary>
        /// Adds a one time job
        /// </summary>
        /// <param name="jobName">Job name</param>
        /// <param name="jobData">Detail of the work of the task</param>
        /// <param name="startAt">The job start time</param>
        public void AddJob<T>(string jobName, JobDataMap jobData = null, string jobGroup = null, DateTime? startAt = null)
        {
            // While the scheduler is shut down, add calls return without scheduling anything or
            // recording a key.
            if (!this.m_scheduler.IsShutdown)
            {
                var trigger = TriggerBuilder.Create()
                     .WithIdentity(jobName, jobGroup ?? this.m_groupName).StartAt((startAt.HasValue ? startAt.Value.ToUniversalTime() : DateTime.UtcNow))
                     .Build();

                var jobBuilder = JobBuilder.Create()
                    .WithIdentity(jobName, jobGroup ?? this.m_groupName)
                    .OfType<T>();

                if (jobData != null)
                {
                    jobBuilder = jobBuilder.UsingJobData(jobData);
                }

                var jobDetail = jobBuilder.Build();

                this.m_scheduler.ScheduleJob(jobDetail, trigger);
                this.m_jobKeyList.Add(jobDetail.Key);
            }
        }

        /// <summary>
        /// List all the executing jobs
        /// </summary>
        /// <returns>List of jobs</returns>
        public IList<IJobExecutionContext> ListExecutingJobs()
        {
            // Returns executing jobs from the whole scheduler, not just this manager's group.
            return this.m_scheduler.GetCurrentlyExecutingJobs();
        }

        /// <summary>
        /// List all the jobs which are scheduled but hasn't executed yet
        /// </summary>
        /// <returns>List of jobs</returns>
        public List<Dictionary<string, object>> ListScheduledJobs()
        {
            var result = new List<Dictionary<string, object>>();
            // Walks every group in the scheduler, so the result includes jobs this manager never
            // added.
            var jobGroups = this.m_scheduler.GetJobGroupNames();

            foreach (var jobGroup in jobGroups)
            {
                var jobKeys = this.m_scheduler.GetJobKeys(GroupMatcher<JobKey>.GroupEquals(jobGroup));
                
                foreach (var job in jobKeys)
                {
                    var jobInfoMap = new Dictionary<string, object>();

                    jobInfoMap.Add("Group", job.Group);
                    jobInfoMap.Add("Name", job.Name);

                    var jobDetail = this.m_scheduler.GetJobDetail(job);

                    // The detail can be null if the job was deleted after its key was listed.
                    if (jobDetail != null && jobDetail.JobDataMap.ContainsKey("_RecurringJobMetadata"))
                    {
                        jobInfoMap.Add("RecurringJobMetadata", jobDetail.JobDataMap["_RecurringJobMetadata"]);
                    }
                    if (jobDetail != null && jobDetail.JobDataMap.ContainsKey(TimedJobCancellationTokenPropName))
                    {
                        // Only the delegate overloads store the token key, so this marks jobs
                        // added through them.
                        jobInfoMap.Add("Cancellable", "True");
                    }

                    result.Add(jobInfoMap);
                }
            }

            return result;
        }

        /// <summary>
        /// Managed cleanup runs only when called from Dispose(); m_disposed keeps cancellation and
        /// deletion to one run.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.m_disposed)
            {
                if (disposing)
                {
                    // When the scheduler is already shut down, nothing is cancelled or deleted and
                    // only the disposed flag is set.
                    if (!this.m_scheduler.IsShutdown)
                    {
                        // Cancel comes before the delete so callbacks that are already running can
                        // observe the token while their jobs are removed.
                        if (!this.m_cancellation.IsCancellationRequested)
                        {
                            this.m_cancellation.Cancel();
                        }

                        this.m_scheduler.DeleteJobs(this.m_jobKeyList);
                    }
                }

                this.m_disposed = true;
            }

            // Cleared on every call, even a repeated one, so any member other than Dispose throws
            // NullReferenceException once the manager has been disposed.
            this.m_scheduler = null;
        }

        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }
    }
}
