using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ClientPlugins.Timelines.ExchangeCalendar;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using ExampleHost;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.Exchange365WebService;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Xunit;

namespace Tests.P001
{
    /// <summary>The plug-in as the host builds it, over an Exchange store with one mailbox.</summary>
    public class ExchangeCalendarTests : IDisposable
    {
        private const string TypeName = ExchangeCalendarLoaderPluginConstants.TimelineTypeName;
        private static readonly DateTime Day = new DateTime(2026, 3, 2);
        private readonly string folder = Path.Combine(Path.GetTempPath(), "p001-" + Guid.NewGuid());
        private readonly TimelineTypeRegistry timelines = new TimelineTypeRegistry();
        private readonly SourceTypeRegistry sources = new SourceTypeRegistry();
        private readonly PasswordEncryptor encryptor = new PasswordEncryptor();

        public ExchangeCalendarTests()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "store.json"), "{'mailboxes':[{'username':'alex@example.com','password':'pw','items':["
                + Item("allday", Day, Day.AddDays(1), ",'isAllDayEvent':true")
                + Item("standup", Day.AddHours(9), Day.AddHours(9.25), ",'location':'Room 4'")
                + Item("late", Day.AddHours(23), Day.AddHours(25), "")
                + Item("next", Day.AddHours(34), Day.AddHours(35), "") + "]}]}");
            Environment.SetEnvironmentVariable(ExchangeServicePortTypeClient.StoreVariable, Path.Combine(folder, "store.json"));
            var context = new PluginContext("ClientPlugins.Timelines.ExchangeCalendar", folder, folder);
            var translator = new Translator(new Dictionary<string, string> { { "ManicTime.Plugin.ExchangeCalendar.Name", "Exchange" } });
            var container = new ServiceContainer(translator, timelines, sources, encryptor, context);
            Program.BuildPlugin(typeof(ExchangeCalendarLoaderPlugin), container, translator, timelines, sources, context);
        }

        public void Dispose() => Directory.Delete(folder, true);

        private static string Item(string id, DateTime start, DateTime end, string more) =>
            $"{{'id':'{id}','subject':'{id}'{more},'start':'{start:yyyy-MM-ddTHH:mm:sszzz}','end':'{end:yyyy-MM-ddTHH:mm:sszzz}'}},";

        private ExchangeCalendarTimeline Timeline(string password)
        {
            var timeline = (ExchangeCalendarTimeline)timelines.CreateTimeline(TypeName, TypeName);
            timeline.Title = "Work";
            timeline.Color = 0x123456;
            timeline.Username = "alex@example.com";
            timeline.EncryptedPassword = encryptor.Encrypt(password);
            return timeline;
        }

        /// <summary>Loads the day view for the timelines and waits for one callback per timeline.</summary>
        private List<KeyValuePair<Dictionary<Timeline, DayViewLoadResult>, Exception>> Load(DateTime from, DateTime to, params Timeline[] loaded)
        {
            var results = new List<KeyValuePair<Dictionary<Timeline, DayViewLoadResult>, Exception>>();
            var done = new CountdownEvent(loaded.Length);
            sources.GetDayViewLoader(TypeName).BeginLoad(loaded.ToDictionary(t => t, t => (object)null), from, to, (result, error) =>
            {
                lock (results) results.Add(new KeyValuePair<Dictionary<Timeline, DayViewLoadResult>, Exception>(result, error));
                done.Signal();
            });
            Assert.True(done.Wait(10000));
            return results;
        }

        [Fact]
        public void PluginStartRegistersTypeFactoriesLoaderWizardSourceTypeAndFetcher()
        {
            Assert.True(timelines.GetTimelineType(TypeName).IsSyncing);
            Assert.Equal("Exchange", timelines.GetTimelineType(TypeName).GetDisplayName());
            var timeline = timelines.CreateTimeline(TypeName, TypeName);
            timeline.Owner.DisplayName = " Alex ";
            Assert.Equal("Alex", Assert.IsType<ExchangeCalendarTimeline>(timeline).DisplayName);
            Assert.IsType<SingleGroupActivity>(timelines.Create<Activity>(timeline));
            Assert.IsType<ExchangeCalendarDayViewLoader>(sources.GetDayViewLoader(TypeName));
            Assert.IsType<ExchangeCalendarActivityFetcher>(sources.GetActivityFetcher(TypeName));
            Assert.IsType<AddExchangeCalendarSourceTimelineViewModel>(sources.GetWizardFactory(TypeName)());
            Assert.Equal("Exchange", sources.GetSourceType(TypeName).GetDisplayName());
        }

        [Fact]
        public void DayViewGivesTheDaysTimedItems()
        {
            var timeline = Timeline("pw");
            var result = Assert.Single(Load(Day, Day.AddDays(1), timeline));
            Assert.Null(result.Value);
            Assert.Equal(new[] { "standup", "late" }, result.Key[timeline].Activities.Select(a => a.EntityId));
        }

        [Fact]
        public void FetchWalksTheDaysNewestFirst()
        {
            var activities = sources.GetActivityFetcher(TypeName).Enumerate(Timeline("pw"), (int)Day.ToOADate(), (int)Day.ToOADate() + 1, null, false);
            Assert.Equal(new[] { "late", "next", "standup", "late" }, activities.Select(a => a.EntityId));
        }

        [Fact]
        public void ConversionDropsAllDayItemsClipsToTheRangeAndSharesOneGroup()
        {
            var timeline = Timeline("pw");
            var activities = Load(Day.AddHours(9.1), Day.AddHours(23.5), timeline).Single().Key[timeline].Activities.ToArray();
            Assert.Equal(new[] { Day.AddHours(9.1), Day.AddHours(23) }, activities.Select(a => a.StartDate));
            Assert.Equal(new[] { Day.AddHours(9.25), Day.AddHours(23.5) }, activities.Select(a => a.EndDate));
            Assert.Equal(new[] { "standup", "late" }, activities.Select(a => a.Title));
            Assert.Equal(new[] { "Room 4", "" }, activities.Select(a => a.Notes));
            Assert.Same(activities[0].Group, activities[1].Group);
            Assert.Equal("Work", activities[0].Group.DisplayName);
            Assert.Equal(0x123456, activities[0].Group.Color);
        }

        [Fact]
        public void WrongPasswordFailsOnlyThatTimeline()
        {
            var wrong = Timeline("nope");
            var right = Timeline("pw");
            var results = Load(Day, Day.AddDays(1), wrong, right);
            var failed = results.Single(r => r.Key.ContainsKey(wrong));
            Assert.Null(failed.Key[wrong]);
            Assert.Contains("unauthorized", failed.Value.Message);
            Assert.Equal(2, results.Single(r => r.Key.ContainsKey(right)).Key[right].Activities.Count());
            Assert.Contains("unauthorized", Assert.ThrowsAny<Exception>(() => sources.GetActivityFetcher(TypeName).Enumerate(wrong, (int)Day.ToOADate(), (int)Day.ToOADate(), null, false).ToList()).Message);
        }
    }
}
