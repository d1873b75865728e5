/*
 * Turns a Google Calendar timeline's events into activities for a range of day numbers, one day at
 * a time, by passing each day's bounds, the credential and the calendar selection to the shared
 * importer.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using System.Collections.Generic;

namespace ClientPlugins.Timelines.GoogleCalendar
{
  public class GoogleCalendarActivityFetcher : IActivityFetcher
  {
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly GoogleCalendarImporter _googleCalendarImporter;

    public GoogleCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
    {
      _timelineEntityFactory = timelineEntityFactory;
      _googleCalendarImporter = googleCalendarImporter;
    }

    public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
    {
      var googleCalendarTimeline = (GoogleCalendarTimeline) timeline;
      // The loop counts down, so the newest day comes first: startDate 100 and endDate 102 fetch
      // day 102, then 101, then 100, each as [day, day+1). Because of yield, no import runs until
      // the caller enumerates.
      for (var day = endDate; day >= startDate; day--)
        foreach (var activity in _googleCalendarImporter.GetEvents(googleCalendarTimeline.CredentialKey, () => _timelineEntityFactory.Create<Group>(timeline), () => _timelineEntityFactory.Create<Activity>(timeline), googleCalendarTimeline.CalendarsToShow, DateHelper.FromDayNumber(day), DateHelper.FromDayNumber(day + 1)))
          yield return activity;
    }
  }
}
