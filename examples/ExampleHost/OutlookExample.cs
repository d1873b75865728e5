using System;
using System.Linq;
using ClientPlugins.Timelines.OutlookCalendar;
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
            var host = new CalendarHost(typeof(OutlookCalendarLoaderPlugin), new PluginContext("ClientPlugins.Timelines.OutlookCalendar", null, null));

            Console.WriteLine("calendar folders:");
            var folders = OutlookCalendarImporter.GetAllCalendarFolders();
            foreach (var folder in folders)
                Console.WriteLine("  " + folder.Name + "  (" + folder.Id + ")");

            var timeline = (OutlookCalendarTimeline)host.Timelines.CreateTimeline(typeName, typeName);
            timeline.OutlookCalendars = folders.Select(f => new OutlookCalendar { Name = f.Name, OutlookCalendarId = f.Id }).ToList();
            return host.PrintDayViewAndFetch(typeName, timeline, args[0], args.Length > 1 ? args[1] : null);
        }
    }
}
