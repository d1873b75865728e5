using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ClientPlugins.Timelines.GoogleCalendar;
using ExampleHost;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Calendar.v3;
using Google.Apis.Util.Store;
using Xunit;

namespace Tests.P002
{
    /// <summary>The plug-in as the host builds it, over a Calendar store with two calendars and a stored token.</summary>
    public class GoogleCalendarTests : IDisposable
    {
        private static readonly DateTime Day = new DateTime(2026, 3, 2);
        private readonly string folder = Path.Combine(Path.GetTempPath(), "p002-" + Guid.NewGuid());
        private readonly TimelineTypeRegistry timelines = new TimelineTypeRegistry();
        private readonly SourceTypeRegistry sources = new SourceTypeRegistry();
        private readonly ServiceContainer container;

        public GoogleCalendarTests()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "client_secret.json"), "{\"installed\":{\"client_id\":\"id\",\"client_secret\":\"secret\"}}");
            new FileDataStore(folder, true).StoreAsync("key", new TokenResponse { AccessToken = "token", ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow }).Wait();
            File.WriteAllText(Path.Combine(folder, "store.json"), "{'accounts':[{'accessToken':'token','calendars':["
                + "{'id':'a','summary':'A','backgroundColor':'#ff0000','events':["
                + "{'id':'allday','summary':'All day','start':{'date':'2026-03-02'},'end':{'date':'2026-03-03'}},"
                + Event("early", Day.AddHours(-1), Day.AddHours(1), "")
                + Event("inside", Day.AddHours(10), Day.AddHours(11), ",'location':'Room','description':'Desc'")
                + Event("late", Day.AddHours(23), Day.AddHours(26), "") + "]},"
                + "{'id':'b','summary':'B','backgroundColor':'#00ff00','events':["
                + Event("noplace", Day.AddHours(12), Day.AddHours(13), ",'description':'Desc'")
                + Event("next", Day.AddHours(33), Day.AddHours(34), "") + "]}]}]}");
            Environment.SetEnvironmentVariable(CalendarService.StoreVariable, Path.Combine(folder, "store.json"));
            var context = new PluginContext("ClientPlugins.Timelines.GoogleCalendar", folder, folder);
            var translator = new Translator();
            container = new ServiceContainer(translator, timelines, sources, context);
            Program.BuildPlugin(typeof(GoogleCalendarLoaderPlugin), container, translator, timelines, sources, context);
        }

        public void Dispose() => Directory.Delete(folder, true);

        private static string Event(string id, DateTime start, DateTime end, string more) =>
            $"{{'id':'{id}','summary':'{id}'{more},'start':{{'dateTime':'{start:yyyy-MM-ddTHH:mm:sszzz}'}},'end':{{'dateTime':'{end:yyyy-MM-ddTHH:mm:sszzz}'}}}},";

        private GoogleCalendarTimeline Timeline(string credentialKey)
        {
            var timeline = (GoogleCalendarTimeline)timelines.CreateTimeline(GoogleCalendarLoaderPlugin.TimelineTypeName, GoogleCalendarLoaderPlugin.TimelineTypeName);
            timeline.CredentialKey = credentialKey;
            timeline.CalendarsToShow = new[] { "a", "b" };
            return timeline;
        }

        private KeyValuePair<DayViewLoadResult, Exception> LoadDay(Timeline timeline)
        {
            var result = new KeyValuePair<DayViewLoadResult, Exception>();
            var done = new ManualResetEventSlim();
            sources.GetDayViewLoader(GoogleCalendarLoaderPlugin.SourceTypeName).BeginLoad(new Dictionary<Timeline, object> { { timeline, null } }, Day, Day.AddDays(1),
                (results, error) => { result = new KeyValuePair<DayViewLoadResult, Exception>(results[timeline], error); done.Set(); });
            Assert.True(done.Wait(10000));
            return result;
        }

        private Activity[] Import(params string[] calendarIds) =>
            container.Resolve<GoogleCalendarImporter>().GetEvents("key", () => new Group(), () => new SingleGroupActivity(), calendarIds, Day, Day.AddDays(1));

        [Fact]
        public void StartRegistersTimelineTypeWizardAndSource()
        {
            Assert.NotNull(timelines.GetTimelineType(GoogleCalendarLoaderPlugin.TimelineTypeName));
            Assert.NotNull(sources.GetWizardFactory(GoogleCalendarLoaderPlugin.SourceTypeName));
            Assert.NotNull(sources.GetSourceType(GoogleCalendarLoaderPlugin.SourceTypeName));
        }

        [Fact]
        public void DayViewLoadsTheTimelinesCalendars()
        {
            var result = LoadDay(Timeline("key"));
            Assert.Null(result.Value);
            Assert.Equal(new[] { "early", "inside", "late", "noplace" }, result.Key.Activities.Select(a => a.Title));
        }

        [Fact]
        public void DayViewTimelineWithoutStoredTokenReportsTheError()
        {
            var result = LoadDay(Timeline("missing"));
            Assert.Null(result.Key);
            Assert.Contains("missing", result.Value.Message);
        }

        [Fact]
        public void FetchGoesDayByDayNewestFirst()
        {
            var activities = sources.GetActivityFetcher(GoogleCalendarLoaderPlugin.SourceTypeName)
                .Enumerate(Timeline("key"), (int)Day.ToOADate(), (int)Day.ToOADate() + 1, null, false).ToList();
            Assert.Equal(new[] { "late", "next", "early", "inside", "late", "noplace" }, activities.Select(a => a.Title));
            Assert.Equal(Day.AddDays(1), activities[0].StartDate);
        }

        [Fact]
        public void ImportLeavesOutAllDayEventsAndClipsToTheRange()
        {
            var activities = Import("a");
            Assert.Equal(new[] { "early", "inside", "late" }, activities.Select(a => a.Title));
            Assert.Equal(new[] { Day, Day.AddHours(10), Day.AddHours(23) }, activities.Select(a => a.StartDate));
            Assert.Equal(new[] { Day.AddHours(1), Day.AddHours(11), Day.AddDays(1) }, activities.Select(a => a.EndDate));
            Assert.Empty(Import());
        }

        [Fact]
        public void ImportOneGroupPerCalendarNotesOnlyWithALocation()
        {
            var activities = Import("a", "b");
            var groups = activities.Select(a => a.Group).Distinct().ToList();
            Assert.Equal(new[] { "A", "B" }, groups.Select(g => g.DisplayName));
            Assert.Equal(new[] { "a", "b" }, groups.Select(g => g.EntityId));
            Assert.Equal(0xff0000, groups[0].Color);
            Assert.Equal("Room - Desc", activities.Single(a => a.Title == "inside").Notes);
            Assert.Equal("", activities.Single(a => a.Title == "noplace").Notes);
        }
    }
}
