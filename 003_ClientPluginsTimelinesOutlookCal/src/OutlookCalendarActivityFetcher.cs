/*
 * Lists calendar activities for a timeline one day at a time, from the last day back to the first,
 * by asking OutlookCalendarImporter for the events between each day's start and the next day's
 * start. The injected entity factory creates the groups and activities for that timeline. Results
 * are yielded lazily, so each day is imported only when the caller iterates that far.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;

        public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory)
        {
            this.timelineEntityFactory = timelineEntityFactory;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            // Days are OLE Automation day numbers and both ends are included, so startDate 100 and
            // endDate 102 import days 102, 101 and 100 in that order.
            for (int date = endDate; date >= startDate; date--)
            {
                // The cast throws InvalidCastException for any timeline that is not an
                // OutlookCalendarTimeline.
                OutlookCalendarTimeline outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;
                var items = OutlookCalendarImporter.GetEvents(outlookCalendarTimeline.OutlookCalendars, outlookCalendarTimeline.UseCategories, () => timelineEntityFactory.Create<Group>(timeline), () => timelineEntityFactory.Create<Activity>(timeline), DateTime.FromOADate(date), DateTime.FromOADate(date + 1));

                foreach (Activity activity in items)
                {
                    yield return activity;
                }
            }
        }
    }
}
