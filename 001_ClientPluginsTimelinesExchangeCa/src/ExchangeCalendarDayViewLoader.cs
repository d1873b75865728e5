using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Loads the calendar items of each Exchange timeline for a day view on a background task and
    /// reports each timeline separately.
    /// </summary>
    public class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly IPasswordEncryptor passwordEncryptor;

        public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, IPasswordEncryptor passwordEncryptor)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.passwordEncryptor = passwordEncryptor;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            Task.Run(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        // One failing timeline does not stop the rest; it is reported with a null
                        // result and the exception.
                        try
                        {
                            var exchangeCalendarTimeline = (ExchangeCalendarTimeline)timeline;
                            var activities = ExchangeCalendarImporter.GetEvents(exchangeCalendarTimeline, passwordEncryptor.Decrypt(exchangeCalendarTimeline.EncryptedPassword),
                                () => timelineEntityFactory.Create<Group>(timeline), () => timelineEntityFactory.Create<Activity>(timeline), fromLocalTime, toLocalTime);
                            onLoadComplete(new[] { timeline }.ToDictionary(t => t, t => new DayViewLoadResult(activities, new Folder[0], null)), null);
                        }
                        catch (Exception ex)
                        {
                            onLoadComplete(new[] { timeline }.ToDictionary(t => t, t => (DayViewLoadResult)null), ex);
                        }
                    }
                }
                catch (Exception e)
                {
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult)null), e);
                }
            });
        }
    }
}
