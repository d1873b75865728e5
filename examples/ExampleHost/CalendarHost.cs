using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ExampleHost
{
    /// <summary>
    /// The host's part for a calendar timeline plug-in: builds it with the timeline and source type
    /// registries, and prints what its day-view loader and activity fetcher give for a timeline.
    /// </summary>
    internal class CalendarHost
    {
        public readonly TimelineTypeRegistry Timelines = new TimelineTypeRegistry();
        public readonly SourceTypeRegistry Sources = new SourceTypeRegistry();

        public CalendarHost(Type pluginType, PluginContext pluginContext, params object[] services)
        {
            var all = new object[] { new Translator(), Timelines, Sources, pluginContext }.Concat(services).ToArray();
            Program.BuildPlugin(pluginType, all.Prepend(new ServiceContainer(all)).ToArray());
        }

        /// <summary>
        /// Prints the day view of the first day and the fetch of the days (yyyy-MM-dd, the last
        /// one optional); 1 when the fetch fails.
        /// </summary>
        public int PrintDayViewAndFetch(string typeName, Timeline timeline, string firstDay, string lastDay)
        {
            var first = DateTime.ParseExact(firstDay, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            var last = lastDay == null ? first : DateTime.ParseExact(lastDay, "yyyy-MM-dd", CultureInfo.InvariantCulture);

            Console.WriteLine("day view " + firstDay + ":");
            var done = new ManualResetEventSlim();
            Sources.GetDayViewLoader(typeName).BeginLoad(
                new Dictionary<Timeline, object> { { timeline, null } }, first, first.AddDays(1), (results, error) =>
                {
                    // The loader's thread is aborted when the program ends; what it reports then
                    // comes after the answer and is not printed.
                    if (done.IsSet)
                        return;
                    if (error != null)
                        Console.WriteLine("  error: " + error.Message);
                    else
                        Print(results[timeline].Activities);
                    done.Set();
                });
            done.Wait();

            Console.WriteLine("fetch " + firstDay + " to " + last.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ":");
            try
            {
                Print(Sources.GetActivityFetcher(typeName).Enumerate(timeline, (int)first.ToOADate(), (int)last.ToOADate(), null, false));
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
                Console.WriteLine($"  {activity.StartDate:yyyy-MM-dd HH:mm}-{activity.EndDate:HH:mm}  [{activity.Group.DisplayName} #{activity.Group.Color:X6}] {activity.Title}  '{activity.Notes}'  ({activity.EntityId})");
        }
    }
}
