/*
 * Loads Outlook calendar events for the day view on a background task and reports each timeline to
 * the callback separately. For every timeline, events in the requested local-time range are
 * imported, with groups and activities created by the entity factory. The callback gets a
 * one-entry dictionary that maps the timeline to its result, which has no folders. The callback
 * can be called once per timeline, from a thread-pool thread rather than the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Timelines;
using System.Linq;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Common;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;

        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory)
        {
            this.timelineEntityFactory = timelineEntityFactory;
        }

        /// <summary>
        /// Returns at once, and results arrive later through onLoadComplete.
        /// </summary>
        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            Task.Run(
              new Action(() =>
              {
                  try
                  {
                      foreach (var timeline in timelinesWithTimestamps.Keys)
                      {
                          // The inner try keeps failures apart: a failing timeline is reported
                          // with a null result and its exception, and the loop goes on to the next
                          // timeline.
                          try
                          {
                              OutlookCalendarTimeline outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;

                              var activities = OutlookCalendarImporter.GetEvents(outlookCalendarTimeline.OutlookCalendars, outlookCalendarTimeline.UseCategories, () => timelineEntityFactory.Create<Group>(timeline), () => timelineEntityFactory.Create<Activity>(timeline), fromLocalTime, toLocalTime);
                              onLoadComplete(new Timeline[] { timeline }.ToDictionary(t => t, t => new DayViewLoadResult(activities, new Folder[0], null)), null);
                          }
                          catch (Exception ex)
                          {
                              onLoadComplete(new Timeline[] { timeline }.ToDictionary(t => t, t => (DayViewLoadResult)null), ex);
                          }
                      }
                  }
                  catch (Exception e)
                  {
                      // Catches errors that escape the per-timeline handler, including one thrown
                      // by the callback inside the inner catch, and reports a null result for
                      // every timeline, even those already reported.
                      onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult)null), e);
                  }
              }
            )
          );
        }
    }
}
