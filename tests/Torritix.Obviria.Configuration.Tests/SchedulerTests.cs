using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Torritix.Obviria.Scheduler;
using Xunit;

namespace Torritix.Obviria.Configuration.Tests
{
    /// <summary>
    /// The scheduler as the service and 008 use it: events registered under an application id,
    /// kept in a file across a restart, and reported through EventExpired when due.
    /// </summary>
    public class SchedulerTests
    {
        private const string APP_ID = "LorveVan.ConfigurationManager";

        private static EventScheduler StartScheduler(string file, BlockingCollection<SchedulerEventArgs> fired)
        {
            var scheduler = new EventScheduler(file);
            scheduler.EventExpired += (sender, e) => fired.Add(e);
            scheduler.Start();
            return scheduler;
        }

        [Fact]
        public void OneTimeAndRecurringEventsSurviveARestartAndFire()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
            var due = DateTime.Now.AddSeconds(2);
            using (var scheduler = new EventScheduler(file))
            {
                scheduler.RegisterOneTimeEvent(APP_ID, (EventID)2, due);
                scheduler.RegisterWeeklyEvent(APP_ID, EventID.CommercialSurvey, due.DayOfWeek, due.TimeOfDay);
            }

            var fired = new BlockingCollection<SchedulerEventArgs>();
            using (var scheduler = StartScheduler(file, fired))
            {
                Assert.Equal(2, scheduler.GetEvents(APP_ID).Count);
                Assert.True(fired.TryTake(out var first, 10000));
                Assert.True(fired.TryTake(out var second, 10000));

                var ids = new[] { first, second }.Select(e => (int)e.ScheduledEvent.EventID).OrderBy(id => id);
                Assert.Equal(new[] { 2, (int)EventID.CommercialSurvey }, ids);
                Assert.All(new[] { first, second }, e => Assert.Equal(APP_ID, e.ScheduledEvent.AppID));
                var left = Assert.Single(scheduler.GetEvents(APP_ID));
                Assert.Equal(RecurrenceType.Weekly, left.RecurrenceType);
                Assert.NotNull(left.LastTriggeredTime);
                Assert.False(fired.TryTake(out _, 500));
            }
            File.Delete(file);
        }

        [Fact]
        public void UnregisteredEventDoesNotFire()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
            var fired = new BlockingCollection<SchedulerEventArgs>();
            using (var scheduler = StartScheduler(file, fired))
            {
                var due = DateTime.Now.AddSeconds(1);
                scheduler.RegisterOneTimeEvent(APP_ID, (EventID)1, due);
                scheduler.RegisterEveryNumberOfDaysEvent(APP_ID, (EventID)3, 1, due.AddMilliseconds(500).TimeOfDay);

                Assert.True(scheduler.UnregisterEvent(APP_ID, (EventID)1));
                Assert.False(scheduler.UnregisterEvent(APP_ID, (EventID)1));

                Assert.True(fired.TryTake(out var only, 10000));
                Assert.Equal((EventID)3, only.ScheduledEvent.EventID);
                Assert.False(fired.TryTake(out _, 1000));
            }
            File.Delete(file);
        }
    }
}
