using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using ClientPlugins.Timelines.ExchangeCalendar;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ExampleHost
{
    /// <summary>
    /// exchange &lt;user name&gt; &lt;password&gt; &lt;day yyyy-MM-dd&gt; [&lt;last day&gt;]: EXCHANGE_CALENDAR_STORE
    /// names the Exchange web-service stand-in's store. A timeline of that account, its password
    /// kept encrypted as the host keeps it, is made with the registered factory; the day view of
    /// the first day and the fetch of the days are printed.
    /// </summary>
    public static class ExchangeExample
    {
        public static int Run(string[] args)
        {
            const string typeName = ExchangeCalendarLoaderPluginConstants.TimelineTypeName;
            var timelineTypeRegistry = new TimelineTypeRegistry();
            var sourceTypeRegistry = new SourceTypeRegistry();
            var translator = new Translator();
            var passwordEncryptor = new PasswordEncryptor();
            var pluginContext = new PluginContext("ClientPlugins.Timelines.ExchangeCalendar", null, null);
            var container = new ServiceContainer(translator, timelineTypeRegistry, sourceTypeRegistry, passwordEncryptor, pluginContext);
            Program.BuildPlugin(typeof(ExchangeCalendarLoaderPlugin), container, translator, timelineTypeRegistry, sourceTypeRegistry, pluginContext);

            var timeline = (ExchangeCalendarTimeline)timelineTypeRegistry.CreateTimeline(typeName, typeName);
            timeline.Username = args[0];
            timeline.EncryptedPassword = passwordEncryptor.Encrypt(args[1]);
            var first = DateTime.ParseExact(args[2], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            var last = args.Length > 3 ? DateTime.ParseExact(args[3], "yyyy-MM-dd", CultureInfo.InvariantCulture) : first;

            Console.WriteLine("day view " + args[2] + ":");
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

            Console.WriteLine("fetch " + args[2] + " to " + last.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ":");
            try
            {
                Print(sourceTypeRegistry.GetActivityFetcher(typeName).Enumerate(timeline, (int)first.ToOADate(), (int)last.ToOADate(), null, false));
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
                Console.WriteLine($"  {activity.StartDate:yyyy-MM-dd HH:mm}-{activity.EndDate:HH:mm}  [{activity.Group.DisplayName}] {activity.Title}  '{activity.Notes}'  ({activity.EntityId})");
        }
    }
}
