using System;
using System.Linq;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Retrieves calendar events form Google.
    /// </summary>
    public class GoogleCalendarImporter
    {
        private readonly GoogleCalendarService googleCalendarService;

        /// <summary>
        /// Creates a new instance of the <see cref="GoogleCalendarImporter"/> class.
        /// </summary>
        /// <param name="googleCalendarService">Used to communicate with Google API.</param>
        public GoogleCalendarImporter(GoogleCalendarService googleCalendarService)
        {
            this.googleCalendarService = googleCalendarService;
        }


        /// <summary>
        /// Retrieves calendar events between <paramref name="from"/> and <paramref name="to"/> date.
        /// GroupId and ActivityId must have not been set. It is the responsibility of the caller.
        /// </summary>
        /// <param name="credentialKey">Key under which the Google sign-in is stored.</param>
        /// <param name="createGroup">Used to create new calendar groups. The calendar group must not contain activities.</param>
        /// <param name="createActivity">Used to create new calendar activities.</param>
        /// <param name="calendarIds">Calendar ids of the calendars that need to be imported.</param>
        /// <param name="from">Start date.</param>
        /// <param name="to">End date.</param>
        /// <returns>Calendar activities.</returns>
        public Activity[] GetEvents(string credentialKey, Func<Group> createGroup, Func<Activity> createActivity, string[] calendarIds, DateTime from, DateTime to)
        {
            // One activity per non-all-day event that overlaps the range, across all requested
            // calendars; empty calendarIds or no matching events give an empty array.
            return this.googleCalendarService.GetCalendarGroups(credentialKey, from, to, calendarIds)
                .SelectMany(calendarGroup => ConvertToActivities(createGroup, createActivity, from, to, calendarGroup)).ToArray();
        }

        private static System.Collections.Generic.IEnumerable<Activity> ConvertToActivities(Func<Group> createGroup, Func<Activity> createActivity, DateTime from, DateTime to, CalendarGroup calendarGroup)
        {
            // One group is created per calendar and shared by all its activities, so every event
            // of a calendar points at the same group instance.
            var group = createGroup();
            group.EntityId = calendarGroup.Id;

            group.DisplayName = calendarGroup.Title;
            group.Color = calendarGroup.Color;
            group.Description = $"Google calendar '{calendarGroup.Title}'";

            // Overlap test is inclusive at both ends: an event ending exactly at from or starting
            // exactly at to is still kept. All-day events are always dropped.
            var calendarEvents = calendarGroup.CalendarEvents.Where(evt => !evt.IsAllDay && evt.StartTime <= to && evt.EndTime >= from);

            // Lazy: createActivity runs only when GetEvents enumerates with ToArray, once per kept
            // event.
            return calendarEvents.Select(evt =>
            {
                var activity = createActivity();
                activity.EntityId = evt.Id;

                activity.Title = evt.Summary;

                // Tooltip is empty whenever Location is blank, even if a description exists.
                activity.Notes = string.IsNullOrWhiteSpace(evt.Location) ? "" : $"{evt.Location} - {evt.Description}";

                activity.Group = group;

                // Clip to the requested range, e.g. an event 08:00-10:00 with from 09:00 and to
                // 09:30 becomes 09:00-09:30.
                activity.StartDate = evt.StartTime < from ? from : evt.StartTime;

                activity.EndDate = evt.EndTime > to ? to : evt.EndTime;

                return activity;
            });
        }
    }
}
