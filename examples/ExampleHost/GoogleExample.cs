using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using ClientPlugins.Timelines.GoogleCalendar;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ExampleHost
{
    /// <summary>
    /// google &lt;plug-in local folder&gt; &lt;credential key&gt; &lt;calendar id,...&gt; &lt;day yyyy-MM-dd&gt; [&lt;last day&gt;]:
    /// the plug-in's local folder holds its OAuth client file and token store; GOOGLE_CALENDAR_STORE
    /// names the Calendar API stand-in's store. A timeline with that credential key and those
    /// calendars is made with the registered factory; the day view of the first day and the fetch
    /// of the days are printed.
    /// </summary>
    public static class GoogleExample
    {
        public static int Run(string[] args)
        {
            var timelineTypeRegistry = new TimelineTypeRegistry();
            var sourceTypeRegistry = new SourceTypeRegistry();
            var translator = new Translator();
            var pluginContext = new PluginContext("ClientPlugins.Timelines.GoogleCalendar", Path.GetFullPath(args[0]), Path.GetFullPath(args[0]));
            var container = new ServiceContainer(translator, timelineTypeRegistry, sourceTypeRegistry, pluginContext);
            Program.BuildPlugin(typeof(GoogleCalendarLoaderPlugin), container, translator, timelineTypeRegistry, sourceTypeRegistry, pluginContext);

            var timeline = (GoogleCalendarTimeline)timelineTypeRegistry.CreateTimeline(GoogleCalendarLoaderPlugin.TimelineTypeName, GoogleCalendarLoaderPlugin.TimelineTypeName);
            timeline.CredentialKey = args[1];
            timeline.CalendarsToShow = args[2].Split(',');
            var first = DateTime.ParseExact(args[3], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            var last = args.Length > 4 ? DateTime.ParseExact(args[4], "yyyy-MM-dd", CultureInfo.InvariantCulture) : first;

            Console.WriteLine("day view " + args[3] + ":");
            var done = new ManualResetEventSlim();
            sourceTypeRegistry.GetDayViewLoader(GoogleCalendarLoaderPlugin.SourceTypeName).BeginLoad(
                new Dictionary<Timeline, object> { { timeline, null } }, first, first.AddDays(1), (results, error) =>
                {
                    if (error != null)
                        Console.WriteLine("  error: " + error.Message);
                    else
                        Print(results[timeline].Activities);
                    done.Set();
                });
            done.Wait();

            Console.WriteLine("fetch " + args[3] + " to " + last.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ":");
            try
            {
                Print(sourceTypeRegistry.GetActivityFetcher(GoogleCalendarLoaderPlugin.SourceTypeName)
                    .Enumerate(timeline, (int)first.ToOADate(), (int)last.ToOADate(), null, false));
            }
            catch (Exception e)
            {
                Console.WriteLine("  error: " + e.Message);
                return 1;
            }
            return 0;
        }

        private static void Print(IEnumerable<Activity> activities)
        {
            foreach (var activity in activities)
                Console.WriteLine($"  {activity.StartDate:yyyy-MM-dd HH:mm}-{activity.EndDate:HH:mm}  [{activity.Group.DisplayName} #{activity.Group.Color:x6}] {activity.Title}  '{activity.Notes}'");
        }
    }
}
