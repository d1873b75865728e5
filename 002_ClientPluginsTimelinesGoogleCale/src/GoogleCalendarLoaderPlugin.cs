/*
 * Registers the Google calendar timeline with the host when the plugin is constructed, using one
 * key for every registration because the source type name and the timeline type name are the same
 * string. The timeline type and its factories are registered first. A single calendar service
 * built from the plugin context and the importer then go into the service registry. The day view
 * loader, wizard, source type and activity fetcher are registered last, and the loader and fetcher
 * are built by the object builder after that service registration.
 */
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using System;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Loads everything that is needed by the Google calendar timeline.
    /// </summary>
    [Finkit.ManicTime.Shared.Plugins.Plugin]
    public class GoogleCalendarLoaderPlugin
    {
        /// <summary>
        /// Type name of a Google calendar.
        /// </summary>
        public const string SourceTypeName = TimelineTypeName;
        /// <summary>
        /// Type name of a Google calendar timeline.
        /// </summary>
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";

        /// <summary>
        /// Google calendar key.
        /// </summary>
        private const string GoogleCalendarNameKey = "ManicTime.Plugin.GoogleCalendar.Name";

        /// <summary>
        /// Creates a new instance of the <see cref="GoogleCalendarLoaderPlugin"/> class.
        /// </summary>
        public GoogleCalendarLoaderPlugin(Finkit.ManicTime.Shared.Ioc.IServiceLocator serviceLocator, ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder, PluginContext pluginContext, IServiceRegistry serviceRegistry)
        {
            // The display name is a lambda, so the translation is looked up each time the name is
            // read rather than once here.
            var timelineType = new TimelineType(TimelineTypeName,
                TimelineTypeName,
                () => translator.Translate("Data.Timeline.GoogleCalendar.Name"),
                true);
            timelineTypeRegistry.RegisterTimelineType(timelineType);

            // Each timeline from this factory names itself from its source key: a source key of
            // "abc" yields "GoogleCalendarTimeline.abc".
            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () => new GoogleCalendarTimeline(timelineType, TimelineTypeName, "Google Calendar", t => $"{nameof(GoogleCalendarTimeline)}.{t.SourceKey}"));
            // Entities for this timeline are created as SingleGroupActivity instances.
            timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new SingleGroupActivity());

            // The service is created once here, and this same object is what gets registered.
            var service = new GoogleCalendarService(pluginContext);

            serviceRegistry.RegisterInstance(service);
            serviceRegistry.RegisterInstance<GoogleCalendarImporter>();

            var dayViewLoader = objectBuilder.Build<GoogleCalendarDayViewLoader>();

            sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, dayViewLoader);
            // The resolve method is passed as a method group and is not called here, so the wizard
            // view model is resolved each time the registry invokes the factory.
            sourceTypeRegistry.RegisterWizardFactory(TimelineTypeName, serviceLocator.Resolve<AddGoogleCalendarTimelineViewModel>);
            sourceTypeRegistry.RegisterSourceType(new SourceType(TimelineTypeName, () => translator.Translate("Data.Timeline.GoogleCalendar.Name"), 5,
                    WebTopics.HelpAddGoogleTimeline, "/ActivityTimelines/GoogleCalendar/Help", new Version(1, 0), () => translator.Translate("Data.Timeline.GoogleCalendar.Description")));

            // The fetcher is built and registered last, after every other registration in this
            // constructor.
            sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, objectBuilder.Build<GoogleCalendarActivityFetcher>());
        }
    }
}
