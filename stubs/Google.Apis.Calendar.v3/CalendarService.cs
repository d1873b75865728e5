// Stand-in for the Google Calendar API v3 client library (Google.Apis.Calendar.v3, not served here), with
// only the requests the Google calendar plug-in makes. There is no network: each request does the server's
// work over a local JSON store, the file named by the environment variable GOOGLE_CALENDAR_STORE. It takes
// the access token of the credential it is given (through the real Google.Apis.Auth), answers 401 when no
// account in the store holds that token, filters by the requested range and page limits, and returns what
// the store holds. Store: {"accounts":[{"accessToken":"...","calendars":[{"id","summary","backgroundColor",
// "events":[{"id","summary","description","location","start":{"dateTime"|"date"},"end":{...}}]}]}]}.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService
    {
        /// <summary>The environment variable that names the store file.</summary>
        public const string StoreVariable = "GOOGLE_CALENDAR_STORE";

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }

        private readonly ITokenAccess credential;

        public CalendarService(BaseClientService.Initializer initializer)
        {
            credential = (ITokenAccess)initializer.HttpClientInitializer;
            CalendarList = new CalendarListResource(this);
            Events = new EventsResource(this);
        }

        public virtual CalendarListResource CalendarList { get; }

        public virtual EventsResource Events { get; }

        /// <summary>The calendars of the store's account that holds the credential's access token.</summary>
        internal async Task<IList<StoreCalendar>> GetCalendarsAsync()
        {
            var path = Environment.GetEnvironmentVariable(StoreVariable)
                ?? throw new InvalidOperationException("Set " + StoreVariable + " to the Google Calendar store file.");
            var store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(path), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            var accessToken = await credential.GetAccessTokenForRequestAsync();
            var account = store.Accounts.FirstOrDefault(a => a.AccessToken == accessToken)
                ?? throw Error(HttpStatusCode.Unauthorized, "Request had invalid authentication credentials.");
            return account.Calendars;
        }

        internal async Task<StoreCalendar> GetCalendarAsync(string calendarId)
        {
            return (await GetCalendarsAsync()).FirstOrDefault(c => c.Id == calendarId) ?? throw Error(HttpStatusCode.NotFound, "Not Found");
        }

        /// <summary>One page of the items: the page token is the index of its first item.</summary>
        internal static List<T> Page<T>(IEnumerable<T> items, string pageToken, int? maxResults, int defaultMaxResults, out string nextPageToken)
        {
            var all = items.ToList();
            var start = pageToken == null ? 0 : int.Parse(pageToken, CultureInfo.InvariantCulture);
            var end = start + (maxResults ?? defaultMaxResults);
            nextPageToken = end < all.Count ? end.ToString(CultureInfo.InvariantCulture) : null;
            return all.Skip(start).Take(end - start).ToList();
        }

        private static GoogleApiException Error(HttpStatusCode status, string message)
        {
            return new GoogleApiException("calendar", message) { HttpStatusCode = status };
        }

        internal class Store
        {
            [JsonProperty("accounts")]
            public List<StoreAccount> Accounts { get; set; }
        }

        internal class StoreAccount
        {
            [JsonProperty("accessToken")]
            public string AccessToken { get; set; }

            [JsonProperty("calendars")]
            public List<StoreCalendar> Calendars { get; set; }
        }

        internal class StoreCalendar : CalendarListEntry
        {
            [JsonProperty("events")]
            public List<Event> Events { get; set; }
        }
    }

    public class CalendarListResource
    {
        private readonly CalendarService service;

        public CalendarListResource(CalendarService service)
        {
            this.service = service;
        }

        public virtual ListRequest List() => new ListRequest(service);

        public virtual GetRequest Get(string calendarId) => new GetRequest(service, calendarId);

        public class ListRequest
        {
            private readonly CalendarService service;

            public ListRequest(CalendarService service)
            {
                this.service = service;
            }

            public virtual int? MaxResults { get; set; }

            public virtual string PageToken { get; set; }

            public async Task<CalendarList> ExecuteAsync()
            {
                var entries = CalendarService.Page((await service.GetCalendarsAsync()).Select(c => new CalendarListEntry { Id = c.Id, Summary = c.Summary, BackgroundColor = c.BackgroundColor }),
                    PageToken, MaxResults, 100, out var nextPageToken);
                return new CalendarList { Items = entries, NextPageToken = nextPageToken };
            }
        }

        public class GetRequest
        {
            private readonly CalendarService service;

            public GetRequest(CalendarService service, string calendarId)
            {
                this.service = service;
                CalendarId = calendarId;
            }

            public virtual string CalendarId { get; }

            public CalendarListEntry Execute()
            {
                var calendar = service.GetCalendarAsync(CalendarId).GetAwaiter().GetResult();
                return new CalendarListEntry { Id = calendar.Id, Summary = calendar.Summary, BackgroundColor = calendar.BackgroundColor };
            }
        }
    }

    public class EventsResource
    {
        private readonly CalendarService service;

        public EventsResource(CalendarService service)
        {
            this.service = service;
        }

        public virtual ListRequest List(string calendarId) => new ListRequest(service, calendarId);

        public class ListRequest
        {
            private readonly CalendarService service;

            public ListRequest(CalendarService service, string calendarId)
            {
                this.service = service;
                CalendarId = calendarId;
            }

            public virtual string CalendarId { get; }

            /// <summary>Exclusive lower bound for an event's end.</summary>
            public virtual DateTimeOffset? TimeMinDateTimeOffset { get; set; }

            /// <summary>Exclusive upper bound for an event's start.</summary>
            public virtual DateTimeOffset? TimeMaxDateTimeOffset { get; set; }

            /// <summary>Recurring events as single instances. The store holds single events only, so
            /// there is nothing to expand.</summary>
            public virtual bool? SingleEvents { get; set; }

            public virtual int? MaxResults { get; set; }

            public virtual string PageToken { get; set; }

            public Events Execute()
            {
                var calendar = service.GetCalendarAsync(CalendarId).GetAwaiter().GetResult();
                var inRange = calendar.Events.Where(e => (TimeMinDateTimeOffset == null || At(e.End) > TimeMinDateTimeOffset)
                    && (TimeMaxDateTimeOffset == null || At(e.Start) < TimeMaxDateTimeOffset));
                return new Events { Items = CalendarService.Page(inRange, PageToken, MaxResults, 250, out var nextPageToken), NextPageToken = nextPageToken };
            }

            /// <summary>A timed event's instant, or local midnight of an all-day event's date.</summary>
            private static DateTimeOffset At(EventDateTime time)
            {
                return time.DateTimeDateTimeOffset ?? new DateTimeOffset(DateTime.Parse(time.Date, CultureInfo.InvariantCulture));
            }
        }
    }
}
