using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Xunit;

namespace Tests.P003
{
    /// <summary>The plug-in as the host builds it, over an Outlook stand-in store (OUTLOOK_STORE) written here.</summary>
    public class OutlookCalendarTests
    {
        private const string TypeName = OutlookCalendarLoaderPlugin.TimelineTypeName;
        private const string Store = @"{ ""categories"": [ { ""name"": ""Customer"", ""color"": 7 } ],
  ""folders"": [ { ""name"": ""Mailbox"", ""entryId"": ""M"", ""defaultItemType"": 0, ""folders"": [
    { ""name"": ""Inbox"", ""entryId"": ""I"", ""defaultItemType"": 0, ""folders"": [ { ""name"": ""Old"", ""entryId"": ""O"", ""defaultItemType"": 0 } ] },
    { ""name"": ""Calendar"", ""entryId"": ""C1"", ""defaultItemType"": 1, ""appointments"": [
      { ""entryId"": ""a1"", ""start"": ""2026-12-14T09:00:00"", ""end"": ""2026-12-14T09:15:00"", ""subject"": ""Standup"", ""location"": ""Room 1"", ""body"": ""b"", ""categories"": """" },
      { ""entryId"": ""a2"", ""start"": ""2026-12-14T10:00:00"", ""end"": ""2026-12-14T11:00:00"", ""subject"": ""Review"", ""categories"": ""Customer, Other"" },
      { ""entryId"": ""a3"", ""start"": ""2026-12-14T15:00:00"", ""end"": ""2026-12-14T15:15:00"", ""subject"": ""standup"", ""categories"": ""Unknown"" },
      { ""entryId"": ""a4"", ""start"": ""2026-12-15T14:00:00"", ""end"": ""2026-12-15T15:00:00"", ""subject"": ""Planning"" },
      { ""entryId"": ""n1"", ""start"": ""2026-12-16T23:00:00"", ""end"": ""2026-12-17T00:30:00"", ""subject"": ""Night"" },
      { ""entryId"": ""r1"", ""start"": ""2026-12-17T16:00:00"", ""end"": ""2026-12-17T16:30:00"", ""subject"": ""Daily"", ""isRecurring"": true },
      { ""entryId"": ""r2"", ""start"": ""2026-12-18T16:00:00"", ""end"": ""2026-12-18T16:30:00"", ""subject"": ""Daily"", ""isRecurring"": true },
      { ""entryId"": ""a5"", ""start"": ""2026-12-20T09:00:00"", ""end"": ""2026-12-20T10:00:00"", ""subject"": ""Later"" } ],
      ""folders"": [ { ""name"": ""Team"", ""entryId"": ""C2"", ""defaultItemType"": 1, ""appointments"": [
        { ""entryId"": ""b1"", ""start"": ""2026-12-14T12:00:00"", ""end"": ""2026-12-14T13:00:00"", ""subject"": ""Lunch"" } ] } ] } ] } ] }";

        private static readonly Lazy<string> StorePath = new Lazy<string>(() =>
        {
            var path = Path.Combine(Path.GetTempPath(), "outlook-store-" + Guid.NewGuid() + ".json");
            File.WriteAllText(path, Store);
            return path;
        });
        private static readonly DateTime Day = new DateTime(2026, 12, 14);
        private readonly TimelineTypeRegistry timelines = new TimelineTypeRegistry();
        private readonly SourceTypeRegistry sources = new SourceTypeRegistry();

        public OutlookCalendarTests()
        {
            Environment.SetEnvironmentVariable(Outlook.Application.StoreVariable, StorePath.Value);
            var translator = new Translator(new Dictionary<string, string> { { "ManicTime.Plugin.OutlookCalendar.Name", "Outlook" } });
            var context = new PluginContext("ClientPlugins.Timelines.OutlookCalendar", null, null);
            ExampleHost.Program.BuildPlugin(typeof(OutlookCalendarLoaderPlugin),
                new ServiceContainer(translator, timelines, sources, context), translator, timelines, sources, context);
        }

        private OutlookCalendarTimeline Timeline(params string[] calendarIds)
        {
            var timeline = (OutlookCalendarTimeline)timelines.CreateTimeline(TypeName, TypeName);
            timeline.OutlookCalendars = calendarIds.Select(id => new OutlookCalendar { Name = "cal " + id, OutlookCalendarId = id, Color = 5 }).ToList();
            return timeline;
        }

        private Activity[] Import(bool useCategories, params string[] calendarIds)
        {
            var timeline = Timeline(calendarIds);
            return OutlookCalendarImporter.GetEvents(timeline.OutlookCalendars, useCategories,
                () => timelines.Create<Group>(timeline), () => timelines.Create<Activity>(timeline), Day, Day.AddDays(1));
        }

        [Fact]
        public void StartRegistersTheReadOnlyTypeFactoriesLoaderWizardSourceTypeAndFetcher()
        {
            Assert.True(timelines.GetTimelineType(TypeName).IsReadOnly);
            var timeline = timelines.CreateTimeline(TypeName, TypeName);
            Assert.IsType<OutlookCalendarTimeline>(timeline);
            Assert.Equal("Outlook", timeline.DisplayName);
            Assert.IsType<SingleGroupActivity>(timelines.Create<Activity>(timeline));
            Assert.IsType<OutlookCalendarDayViewLoader>(sources.GetDayViewLoader(TypeName));
            Assert.IsType<OutlookCalendarActivityFetcher>(sources.GetActivityFetcher(TypeName));
            Assert.IsType<AddOutlookCalendarSourceTimelineViewModel>(sources.GetWizardFactory(TypeName)());
            Assert.Equal(WebTopics.HelpAddOutlookTimeline, sources.GetSourceType(TypeName).HelpTopic);
        }

        [Fact]
        public void DayViewReportsEachTimelineOnceAndAFailingOneAsNullWithItsError()
        {
            var good = Timeline("C2");
            var bad = Timeline("missing");
            var reports = new List<KeyValuePair<Dictionary<Timeline, DayViewLoadResult>, Exception>>();
            var done = new CountdownEvent(2);
            sources.GetDayViewLoader(TypeName).BeginLoad(new Dictionary<Timeline, object> { { good, null }, { bad, null } }, Day, Day.AddDays(1),
                (results, error) => { lock (reports) reports.Add(new KeyValuePair<Dictionary<Timeline, DayViewLoadResult>, Exception>(results, error)); done.Signal(); });
            Assert.True(done.Wait(10000));
            var goodReport = reports.Single(r => r.Key.ContainsKey(good));
            Assert.Null(goodReport.Value);
            var lunch = goodReport.Key[good].Activities.Single();
            Assert.Equal("Lunch", lunch.Title);
            Assert.Equal(Day.AddHours(12), lunch.StartDate);
            var badReport = reports.Single(r => r.Key.ContainsKey(bad));
            Assert.Null(badReport.Key[bad]);
            Assert.NotNull(badReport.Value);
        }

        [Fact]
        public void FetchYieldsDayByDayNewestFirst()
        {
            var fetched = sources.GetActivityFetcher(TypeName).Enumerate(Timeline("C1"), (int)Day.ToOADate(), (int)Day.ToOADate() + 1, null, false);
            Assert.Equal(new[] { "a4", "a1", "a2", "a3" }, fetched.Select(a => a.EntityId));
        }

        [Fact]
        public void FolderListHoldsTheCalendarFoldersAsParentAndName()
        {
            var folders = OutlookCalendarImporter.GetAllCalendarFolders();
            Assert.Equal(new[] { @"Mailbox\Calendar:C1", @"Mailbox\Calendar\Team:C2" }, folders.Select(f => f.Name + ":" + f.Id));
        }

        [Fact]
        public void ImportGroupsByFirstCategoryElseTheCalendarsGroupAndKeepsTheRange()
        {
            var activities = Import(true, "C1");
            Assert.Equal(new[] { "a1", "a2", "a3" }, activities.Select(a => a.EntityId));
            Assert.Equal("Standup (Room 1)", activities[0].Title);
            Assert.Equal(new[] { "cal C1", "Customer", "cal C1" }, activities.Select(a => a.Group.DisplayName));
            Assert.Equal(5, activities[0].Group.Color);
            Assert.Equal(OutlookGroups.MapOutlookColorToColor(7), activities[1].Group.Color);
        }

        [Fact]
        public void ImportKeepsItemsOverlappingTheWindowClippedAndOccurrencesAtTheirOwnTimes()
        {
            var timeline = Timeline("C1");
            var activities = OutlookCalendarImporter.GetEvents(timeline.OutlookCalendars, false,
                () => timelines.Create<Group>(timeline), () => timelines.Create<Activity>(timeline), Day.AddDays(3), Day.AddDays(5));
            Assert.Equal(new[] { "n1 17 00:00-17 00:30", "r1 17 16:00-17 16:30", "r2 18 16:00-18 16:30" },
                activities.Select(a => a.EntityId + a.StartDate.ToString(" dd HH:mm") + a.EndDate.ToString("-dd HH:mm")));
        }

        [Fact]
        public void ImportWithoutCategoriesMakesOneGroupPerSubjectIgnoringCase()
        {
            var activities = Import(false, "C1");
            Assert.Same(activities[0].Group, activities[2].Group);
            Assert.Equal(new[] { "Standup", "Review", "Standup" }, activities.Select(a => a.Group.DisplayName));
        }

        [Fact]
        public void GroupsNeedADefaultGroupAndMapOnlyThe26OutlookColours()
        {
            Assert.Equal(ColorHelper.FromRgb(133, 207, 232), OutlookGroups.MapOutlookColorToColor(7));
            var strings = new ResourceManager("ClientPlugins.Timelines.OutlookCalendar.Strings", typeof(OutlookGroups).Assembly);
            Assert.Equal(strings.GetString("Notification_Error_UnexpectedOutlookColor"), Assert.Throws<Exception>(() => OutlookGroups.MapOutlookColorToColor(26)).Message);
            Assert.Equal(strings.GetString("Notification_Error_DefaultGroupIsNull"), Assert.Throws<Exception>(() => new OutlookGroups().GetGroup("Customer")).Message);
        }
    }
}
