using System;
using System.Linq;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Turns the calendar items of an Exchange timeline's mailbox into activities.
    /// </summary>
    public static class ExchangeCalendarImporter
    {
        /// <summary>
        /// Reads the items between <paramref name="from"/> and <paramref name="to"/> (local times)
        /// with the timeline's account and the given password, and returns one activity per item
        /// that is not an all-day event.
        /// </summary>
        public static Activity[] GetEvents(ExchangeCalendarTimeline timeline, string password, Func<Group> createGroup, Func<Activity> createActivity, DateTime from, DateTime to)
        {
            // One group per timeline, shared by all its activities.
            var group = createGroup();
            group.EntityId = timeline.Username;
            group.DisplayName = timeline.DisplayName;
            group.DisplayKey = group.DisplayName;
            group.Color = timeline.Color;
            group.Description = $"Exchange calendar '{timeline.Username}'";

            return ExchangeCalendarService.GetCalendarItems(timeline.Username, password, from, to)
                .Where(item => !item.IsAllDayEvent)
                .Select(item =>
                {
                    // The service gives UTC times; the range is local.
                    var start = item.Start.ToLocalTime();
                    var end = item.End.ToLocalTime();
                    var activity = createActivity();
                    activity.EntityId = item.ItemId.Id;
                    activity.Title = item.Subject;
                    activity.Notes = item.Location ?? "";
                    activity.Group = group;
                    // Clipped to the range, e.g. 23:00-01:00 read for one day ends at midnight.
                    activity.StartDate = start < from ? from : start;
                    activity.EndDate = end > to ? to : end;
                    return activity;
                }).ToArray();
        }
    }
}
