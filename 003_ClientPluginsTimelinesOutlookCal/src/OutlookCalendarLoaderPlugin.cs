/*
 * Registers the Outlook calendar source with the host when the plugin is constructed. It registers
 * a read-only timeline type with its timeline and entity factories, a day view loader, an
 * add-source wizard, a source type entry and an activity fetcher. All of these are registered
 * under TimelineTypeName, and display names are translated on demand through the stored
 * translator.
 */
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Common.Presentation;
using Finkit.ManicTime.Client.Common.PurchaseModel;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Plugin]
    public class OutlookCalendarLoaderPlugin
    {
        private readonly ITranslator translator;
        private const string TimelineDisplayName = @"ManicTime.Plugin.OutlookCalendar.Name";
        /// <summary>
        /// SourceTypeName and TimelineTypeName hold the same string. Only TimelineTypeName is used
        /// for the registrations below.
        /// </summary>
        public const string SourceTypeName = @"ManicTime/OutlookCalendar";
        public const string TimelineTypeName = @"ManicTime/OutlookCalendar";

        public OutlookCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder, PluginContext pluginContext)
        {                
            this.translator = translator;
            var dayViewLoader = objectBuilder.Build<OutlookCalendarDayViewLoader>();
            // The display name is passed as a lambda, so the translation is looked up each time it
            // is asked for instead of once here.
            var timelineType = new TimelineType(pluginContext.PluginId, TimelineTypeName,
                    () => this.translator.Translate(TimelineDisplayName)).WithIsReadOnly(true);
            timelineTypeRegistry.RegisterTimelineType(timelineType);
            // Each call builds a fresh OutlookCalendarTimeline that uses the type name as both its
            // type and generic type name. Its default display name comes from the registered
            // timeline type.
            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName,
                () => new OutlookCalendarTimeline(timelineType, TimelineTypeName,
                    TimelineTypeName, x => x.TimelineType.GetDisplayName()));
            timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName,
                () => new SingleGroupActivity(null));
                        
            sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, dayViewLoader);
            // The Resolve method group is registered, so the wizard view model is resolved anew
            // each time the factory is invoked.
            sourceTypeRegistry.RegisterWizardFactory(TimelineTypeName, serviceLocator.Resolve<ClientPlugins.Timelines.OutlookCalendar.Wizard.AddOutlookCalendarSourceTimelineViewModel>);
            sourceTypeRegistry.RegisterSourceType(
                new SourceType(TimelineTypeName, () => this.translator.Translate(TimelineDisplayName), 4)
                    .WithHelpTopic(WebTopics.HelpAddOutlookTimeline)
                    .WithRibbonToolTipFile("OutlookRibbonToolTipInfo.html")
                    .WithAddSourceTimelineHelpTitle(() => translator.Translate(TimelineDisplayName)));
            sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, objectBuilder.Build<OutlookCalendarActivityFetcher>());
        }
    }
}
