using Google.Apis.Calendar.v3.Data;
using System;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Represents a google calendar group.
    /// </summary>
    public class CalendarGroup
    {
        /// <summary>
        /// Represents an instance of the <see cref="CalendarGroup"/> class.
        /// </summary>
        public CalendarGroup()
        {

        }

        /// <summary>
        /// Group id.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Group title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Calendar color.
        /// </summary>
        public int Color { get; set; }

        /// <summary>
        /// Calendar events (appointments).
        /// </summary>
        public CalendarEvent[] CalendarEvents { get; set; }
    }
    /// <summary>
    /// Represents an event.
    /// </summary>
    public class CalendarEvent
    {
        /// <summary>
        /// Id of the event.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Event start time.
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Event end time.
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Title of the event.
        /// </summary>
        public string Summary { get; set; }

        /// <summary>
        /// Description of the event.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Event location.
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Is event all day event.
        /// </summary>
        public bool IsAllDay { get; set; }

        /// <summary>
        /// Converts google calendar event to calendar event instance.
        /// </summary>
        /// <param name="googleEvent">Google event</param>
        /// <returns>calendar event</returns>
        public static CalendarEvent FromGoogleEvent(Event googleEvent)
        {
            var calendarEvent = new CalendarEvent();

            calendarEvent.Id = googleEvent.Id;

            calendarEvent.Summary = googleEvent.Summary;
            
            calendarEvent.Description = googleEvent.Description;
            calendarEvent.Location = googleEvent.Location;

            // Google sets Start.Date only for all-day events; timed events carry a date-time
            // instead.
            calendarEvent.IsAllDay = googleEvent.Start.Date != null;

            // Timed events use the offset value; all-day ones parse the date text with invariant
            // culture, giving midnight of that day.
            var dateTime = (googleEvent.Start.DateTimeRaw != null) ? googleEvent.Start.DateTimeDateTimeOffset : DateTime.Parse(googleEvent.Start.Date, GoogleCalendarService.InvariantCulture);
            // Takes the clock time as sent, dropping the offset, so no conversion to local time
            // happens here. A missing value becomes DateTime.MinValue.
            calendarEvent.StartTime = dateTime.HasValue ? dateTime.Value.DateTime : DateTime.MinValue;

            // For all-day events the end date is the day after the last day, so a one-day event on
            // the 5th ends at midnight of the 6th.
            dateTime = (googleEvent.End.DateTimeRaw != null) ? googleEvent.End.DateTimeDateTimeOffset : DateTime.Parse(googleEvent.End.Date, GoogleCalendarService.InvariantCulture);
            // MinValue here makes the event fail the importer's overlap test for any normal range.
            calendarEvent.EndTime = dateTime.HasValue ? dateTime.Value.DateTime : DateTime.MinValue;

            return calendarEvent;
        }
    }
}
