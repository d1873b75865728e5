using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using ClientPlugins.Timelines.OutlookCalendar;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ExampleHost
{
    /// <summary>
    /// outlook &lt;day yyyy-MM-dd&gt; [&lt;last day&gt;]: OUTLOOK_STORE names the Outlook stand-in's store.
    /// The calendar folders are listed; a timeline of all of them (as the wizard would save it with
    /// every folder checked) is made with the registered factory; the day view of the first day and
    /// the fetch of the days are printed.
    /// </summary>
    public static class OutlookExample
    {
        public static int Run(string[] args)
        {
            const string typeName = OutlookCalendarLoaderPlugin.TimelineTypeName;
            var timelineTypeRegistry = new TimelineTypeRegistry();
            var sourceTypeRegistry = new SourceTypeRegistry();
            var translator = new Translator();
            var pluginContext = new PluginContext("ClientPlugins.Timelines.OutlookCalendar", null, null);
            var container = new ServiceContainer(translator, timelineTypeRegistry, sourceTypeRegistry, pluginContext);
            Program.BuildPlugin(typeof(OutlookCalendarLoaderPlugin), container, translator, timelineTypeRegistry, sourceTypeRegistry, pluginContext);

            Console.WriteLine("calendar folders:");
            var folders = OutlookCalendarImporter.GetAllCalendarFolders();
            foreach (var folder in folders)
                Console.WriteLine("  " + folder.Name + "  (" + folder.Id + ")");

            var timeline = (OutlookCalendarTimeline)timelineTypeRegistry.CreateTimeline(typeName, typeName);
            timeline.OutlookCalendars = folders.Select(f => new OutlookCalendar { Name = f.Name, OutlookCalendarId = f.Id }).ToList();
            var first = DateTime.ParseExact(args[0], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            var last = args.Length > 1 ? DateTime.ParseExact(args[1], "yyyy-MM-dd", CultureInfo.InvariantCulture) : first;

            Console.WriteLine("day view " + args[0] + ":");
            var done = new ManualResetEventSlim();
            sourceTypeRegistry.GetDayViewLoader(typeName).BeginLoad(
                new Dictionary<Timeline, object> { { timeline, null } }, first, first.AddDays(1), (results, error) =>
                {
                    if (error != null)
                        Console.WriteLine("  error: " + error.Message);
                    else
                        Print(results[timeline].Activities);
                    done.Set();
                });
            done.Wait();

            Console.WriteLine("fetch " + args[0] + " to " + last.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ":");
            Print(sourceTypeRegistry.GetActivityFetcher(typeName).Enumerate(timeline, (int)first.ToOADate(), (int)last.ToOADate(), null, false));
            return 0;
        }

        private static void Print(IEnumerable<Activity> activities)
        {
            foreach (var activity in activities)
                Console.WriteLine($"  {activity.StartDate:yyyy-MM-dd HH:mm}-{activity.EndDate:HH:mm}  [{activity.Group.DisplayName} #{activity.Group.Color:X6}] {activity.Title}  '{activity.Notes}'  ({activity.EntityId})");
        }
    }
}
