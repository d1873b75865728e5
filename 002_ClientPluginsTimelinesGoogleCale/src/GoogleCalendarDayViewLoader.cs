/*
 * Loads Google Calendar events for day-view timelines in the background and reports them through a
 * callback, one call per timeline. Each timeline gets its own importer call over the same local
 * time window, and a failure for one is reported with its exception while the rest still load.
 */
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar
{
  public class GoogleCalendarDayViewLoader : IDayViewLoader
  {
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly GoogleCalendarImporter _googleCalendarImporter;

    public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
    {
      _timelineEntityFactory = timelineEntityFactory;
      _googleCalendarImporter = googleCalendarImporter;
    }

    public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
    {
      // BeginLoad returns at once, and onLoadComplete is called from a thread-pool thread.
      System.Threading.Tasks.Task.Run(() =>
      {
        try
        {
          foreach (var timeline in timelinesWithTimestamps.Keys)
            try
            {
              // Reports a one-entry dictionary with the events, an empty folder list and a null
              // exception.
              onLoadComplete(new[]
              {
                timeline
              }.ToDictionary(v => v, v => new DayViewLoadResult(_googleCalendarImporter.GetEvents(((GoogleCalendarTimeline)v).CredentialKey, () => _timelineEntityFactory.Create<Group>(timeline), () => _timelineEntityFactory.Create<Activity>(timeline), ((GoogleCalendarTimeline)v).CalendarsToShow, fromLocalTime, toLocalTime), new Folder[0], null)), null);
            }
            catch (Exception e)
            {
              onLoadComplete(new[]
              {
                timeline
              }.ToDictionary(v => v, v => (DayViewLoadResult) null), e);
            }
        }
        catch (Exception e)
        {
          // Reached when code outside the per-timeline catch throws, including the callback called
          // from that catch. Every timeline is then reported with a null result and the exception.
          onLoadComplete(
            timelinesWithTimestamps.Keys.ToDictionary(v => v, v => (DayViewLoadResult) null), e);
        }
      });
    }
  }
}
