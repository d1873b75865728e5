using System.Collections.Generic;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Yields an Exchange timeline's activities for search and browsing one day at a time, newest
    /// day first, so a caller can stop early without fetching the whole range.
    /// </summary>
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly IPasswordEncryptor passwordEncryptor;

        public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, IPasswordEncryptor passwordEncryptor)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.passwordEncryptor = passwordEncryptor;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            var exchangeCalendarTimeline = (ExchangeCalendarTimeline)timeline;
            // Both bounds are inclusive day numbers; each pass covers [day, day + 1).
            for (var day = endDate; day >= startDate; day--)
                foreach (var activity in ExchangeCalendarImporter.GetEvents(exchangeCalendarTimeline, passwordEncryptor.Decrypt(exchangeCalendarTimeline.EncryptedPassword),
                    () => timelineEntityFactory.Create<Group>(timeline), () => timelineEntityFactory.Create<Activity>(timeline), DateHelper.FromDayNumber(day), DateHelper.FromDayNumber(day + 1)))
                    yield return activity;
        }
    }
}
