using ClientPlugins.Timelines.ExchangeCalendar;
using Finkit.ManicTime.Common.Servers.Repositories;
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
            var passwordEncryptor = new PasswordEncryptor();
            var host = new CalendarHost(typeof(ExchangeCalendarLoaderPlugin), new PluginContext("ClientPlugins.Timelines.ExchangeCalendar", null, null), passwordEncryptor);

            var timeline = (ExchangeCalendarTimeline)host.Timelines.CreateTimeline(typeName, typeName);
            timeline.Username = args[0];
            timeline.EncryptedPassword = passwordEncryptor.Encrypt(args[1]);
            return host.PrintDayViewAndFetch(typeName, timeline, args[2], args.Length > 3 ? args[3] : null);
        }
    }
}
