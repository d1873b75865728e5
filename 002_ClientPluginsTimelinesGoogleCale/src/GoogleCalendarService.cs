using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Communicates with the Google Calendar API. Each sign-in is kept under its own key in a token
    /// store in the plug-in's local folder, next to the OAuth client file (client_secret.json).
    /// </summary>
    public class GoogleCalendarService
    {
        /// <summary>
        /// Culture used to parse dates sent by Google.
        /// </summary>
        public static CultureInfo InvariantCulture => CultureInfo.InvariantCulture;

        private static readonly string[] Scopes = { CalendarService.Scope.CalendarReadonly };

        private readonly string folder;

        /// <summary>
        /// Creates a new instance of the <see cref="GoogleCalendarService"/> class.
        /// </summary>
        /// <param name="pluginContext">Gives the plug-in's local folder, where tokens are stored.</param>
        public GoogleCalendarService(PluginContext pluginContext)
        {
            this.folder = pluginContext.GetLocalAppDataFolderPath();
        }

        /// <summary>
        /// Signs in to Google in the browser and stores the token under <paramref name="key"/>; a token
        /// already stored under that key is used without signing in.
        /// </summary>
        public Task<UserCredential> FetchCredentialAsync(string key, CancellationToken cancellationToken)
        {
            return GoogleWebAuthorizationBroker.AuthorizeAsync(this.LoadClientSecrets(), Scopes, key, cancellationToken, new FileDataStore(this.folder, true));
        }

        /// <summary>
        /// Lists the calendars of the account signed in under <paramref name="key"/>.
        /// </summary>
        public async Task<GoogleCalendarListItem[]> FetchCalendarListAsync(string key)
        {
            var service = CreateService(await this.LoadCredentialAsync(key));
            var items = new List<GoogleCalendarListItem>();
            string pageToken = null;
            do
            {
                var request = service.CalendarList.List();
                request.PageToken = pageToken;
                var page = await request.ExecuteAsync();
                items.AddRange(page.Items.Select(calendar => new GoogleCalendarListItem { CalendarId = calendar.Id, Title = calendar.Summary }));
                pageToken = page.NextPageToken;
            }
            while (pageToken != null);

            return items.ToArray();
        }

        /// <summary>
        /// Reads the events between <paramref name="from"/> and <paramref name="to"/> (local times) of
        /// each calendar, with the account signed in under <paramref name="key"/>.
        /// </summary>
        public IEnumerable<CalendarGroup> GetCalendarGroups(string key, DateTime from, DateTime to, string[] calendarIds)
        {
            if (calendarIds == null || calendarIds.Length == 0)
            {
                return new CalendarGroup[0];
            }

            var service = CreateService(this.LoadCredentialAsync(key).GetAwaiter().GetResult());
            return calendarIds.Select(calendarId =>
            {
                var calendar = service.CalendarList.Get(calendarId).Execute();
                return new CalendarGroup
                {
                    Id = calendar.Id,
                    Title = calendar.Summary,
                    Color = int.Parse(calendar.BackgroundColor.TrimStart('#'), NumberStyles.HexNumber, InvariantCulture),
                    CalendarEvents = GetEvents(service, calendarId, from, to).Select(CalendarEvent.FromGoogleEvent).ToArray()
                };
            }).ToArray();
        }

        private static IEnumerable<Event> GetEvents(CalendarService service, string calendarId, DateTime from, DateTime to)
        {
            var events = new List<Event>();
            string pageToken = null;
            do
            {
                var request = service.Events.List(calendarId);
                request.TimeMinDateTimeOffset = new DateTimeOffset(from);
                request.TimeMaxDateTimeOffset = new DateTimeOffset(to);
                request.SingleEvents = true;
                request.PageToken = pageToken;
                var page = request.Execute();
                events.AddRange(page.Items);
                pageToken = page.NextPageToken;
            }
            while (pageToken != null);

            // CalendarEvent keeps the clock time as sent, so the times are moved to the local zone first.
            foreach (var time in events.SelectMany(e => new[] { e.Start, e.End }))
            {
                time.DateTimeDateTimeOffset = time.DateTimeDateTimeOffset?.ToLocalTime();
            }

            return events;
        }

        private static CalendarService CreateService(UserCredential credential)
        {
            return new CalendarService(new BaseClientService.Initializer { HttpClientInitializer = credential });
        }

        /// <summary>
        /// The credential stored under <paramref name="key"/>; throws when there is none, so that only
        /// <see cref="FetchCredentialAsync"/> signs in.
        /// </summary>
        private async Task<UserCredential> LoadCredentialAsync(string key)
        {
            var flow = new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer
            {
                ClientSecrets = this.LoadClientSecrets(),
                Scopes = Scopes,
                DataStore = new FileDataStore(this.folder, true)
            });
            var token = await flow.LoadTokenAsync(key, CancellationToken.None);
            if (token == null)
            {
                throw new InvalidOperationException($"No Google sign-in is stored under '{key}'. Sign in to Google again.");
            }

            return new UserCredential(flow, key, token);
        }

        private ClientSecrets LoadClientSecrets()
        {
            return GoogleClientSecrets.FromFile(Path.Combine(this.folder, "client_secret.json")).Secrets;
        }
    }
}
