using System.IO;
using ClientPlugins.Timelines.GoogleCalendar;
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
            var host = new CalendarHost(typeof(GoogleCalendarLoaderPlugin), new PluginContext("ClientPlugins.Timelines.GoogleCalendar", Path.GetFullPath(args[0]), Path.GetFullPath(args[0])));

            var timeline = (GoogleCalendarTimeline)host.Timelines.CreateTimeline(GoogleCalendarLoaderPlugin.TimelineTypeName, GoogleCalendarLoaderPlugin.TimelineTypeName);
            timeline.CredentialKey = args[1];
            timeline.CalendarsToShow = args[2].Split(',');
            return host.PrintDayViewAndFetch(GoogleCalendarLoaderPlugin.SourceTypeName, timeline, args[3], args.Length > 4 ? args[4] : null);
        }
    }
}
