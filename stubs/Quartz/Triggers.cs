// Stand-in for Quartz.NET 2.x's ITrigger, TriggerBuilder and SimpleScheduleBuilder (2.x API),
// built into triggers of the served Quartz 3.
extern alias QuartzServed;
using System;
using Served = QuartzServed::Quartz;

namespace Quartz
{
    public interface ITrigger
    {
        TriggerKey Key { get; }
        DateTimeOffset? GetNextFireTimeUtc();
    }

    internal class Trigger : ITrigger
    {
        public Trigger(TriggerKey key, Served.ITrigger served)
        {
            Key = key;
            Served = served;
        }

        public TriggerKey Key { get; private set; }
        internal Served.ITrigger Served { get; private set; }

        public DateTimeOffset? GetNextFireTimeUtc() => Served.GetNextFireTimeUtc();
    }

    public class SimpleScheduleBuilder
    {
        internal TimeSpan Interval;
        internal bool Forever;
        internal bool MisfireNextWithRemainingCount;

        public SimpleScheduleBuilder WithInterval(TimeSpan interval)
        {
            Interval = interval;
            return this;
        }

        public SimpleScheduleBuilder RepeatForever()
        {
            Forever = true;
            return this;
        }

        public SimpleScheduleBuilder WithMisfireHandlingInstructionNextWithRemainingCount()
        {
            MisfireNextWithRemainingCount = true;
            return this;
        }
    }

    public class TriggerBuilder
    {
        private TriggerKey m_key;
        private DateTimeOffset m_startAt = DateTimeOffset.UtcNow;
        private SimpleScheduleBuilder m_schedule;

        public static TriggerBuilder Create() => new TriggerBuilder();

        public TriggerBuilder WithIdentity(string name, string group)
        {
            m_key = new TriggerKey(name, group);
            return this;
        }

        public TriggerBuilder StartAt(DateTimeOffset startAt)
        {
            m_startAt = startAt;
            return this;
        }

        public TriggerBuilder WithSimpleSchedule(Action<SimpleScheduleBuilder> action)
        {
            m_schedule = new SimpleScheduleBuilder();
            action(m_schedule);
            return this;
        }

        public ITrigger Build()
        {
            var key = m_key ?? new TriggerKey(Guid.NewGuid().ToString("N"), null);
            var builder = Served.TriggerBuilder.Create().WithIdentity(key.ToServed()).StartAt(m_startAt);
            if (m_schedule != null)
            {
                var schedule = m_schedule;
                builder = Served.SimpleScheduleTriggerBuilderExtensions.WithSimpleSchedule(builder, x =>
                {
                    x.WithInterval(schedule.Interval);
                    if (schedule.Forever)
                        x.RepeatForever();
                    if (schedule.MisfireNextWithRemainingCount)
                        x.WithMisfireHandlingInstructionNextWithRemainingCount();
                });
            }
            return new Trigger(key, builder.Build());
        }
    }
}
