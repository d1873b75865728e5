// Stand-in for the data types of the Google Calendar API v3 client library (not served here): the JSON
// resources the Google calendar plug-in reads, with the names of the API's JSON fields.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3.Data
{
    public class CalendarListEntry
    {
        [JsonProperty("id")]
        public virtual string Id { get; set; }

        [JsonProperty("summary")]
        public virtual string Summary { get; set; }

        /// <summary>The calendar's colour, "#rrggbb".</summary>
        [JsonProperty("backgroundColor")]
        public virtual string BackgroundColor { get; set; }
    }

    public class CalendarList
    {
        [JsonProperty("items")]
        public virtual IList<CalendarListEntry> Items { get; set; }

        [JsonProperty("nextPageToken")]
        public virtual string NextPageToken { get; set; }
    }

    public class Event
    {
        [JsonProperty("id")]
        public virtual string Id { get; set; }

        [JsonProperty("summary")]
        public virtual string Summary { get; set; }

        [JsonProperty("description")]
        public virtual string Description { get; set; }

        [JsonProperty("location")]
        public virtual string Location { get; set; }

        [JsonProperty("start")]
        public virtual EventDateTime Start { get; set; }

        [JsonProperty("end")]
        public virtual EventDateTime End { get; set; }
    }

    public class Events
    {
        [JsonProperty("items")]
        public virtual IList<Event> Items { get; set; }

        [JsonProperty("nextPageToken")]
        public virtual string NextPageToken { get; set; }
    }

    public class EventDateTime
    {
        /// <summary>"yyyy-mm-dd", set for all-day events only.</summary>
        [JsonProperty("date")]
        public virtual string Date { get; set; }

        /// <summary>RFC 3339 date and time with offset, set for timed events.</summary>
        [JsonProperty("dateTime")]
        public virtual string DateTimeRaw { get; set; }

        /// <summary><see cref="DateTimeRaw"/> parsed; setting it rewrites the text.</summary>
        [JsonIgnore]
        public virtual DateTimeOffset? DateTimeDateTimeOffset
        {
            get => DateTimeRaw == null ? (DateTimeOffset?)null : DateTimeOffset.Parse(DateTimeRaw, CultureInfo.InvariantCulture);
            set => DateTimeRaw = value?.ToString("yyyy-MM-dd'T'HH:mm:ssK", CultureInfo.InvariantCulture);
        }
    }
}
