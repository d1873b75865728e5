/*
 * Registers the Exchange calendar source with the client while the plugin is constructed. The
 * registrations are a syncing timeline type with factories for its timeline and activity objects,
 * a day view loader, an add-source wizard, the source type entry with its help and support texts,
 * and an activity fetcher. Each registration is keyed by the same type name constant, which is how
 * the registries tie them together. Only the translator is kept, for the lambdas that translate
 * names later.
 */
using System;
using ClientPlugins.Timelines.ExchangeCalendar.Properties;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Shared.Ioc;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    [Plugin]
    public class ExchangeCalendarLoaderPlugin
    {
        private readonly ITranslator translator;
        private const string nameTranslationKey = "ManicTime.Plugin.ExchangeCalendar.Name";

        public ExchangeCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder, PluginContext pluginContext)
        {
            const string timelineTypeName = ExchangeCalendarLoaderPluginConstants.TimelineTypeName;
            this.translator = translator;

            // The name is passed as a lambda, so the translation is looked up each time it is read
            // rather than fixed at construction.
            var timelineType = new TimelineType(pluginContext.PluginId, timelineTypeName, () => this.translator.Translate(nameTranslationKey)).WithSyncing(true);
            timelineTypeRegistry.RegisterTimelineType(timelineType);
            // The type name serves as both the type name and the generic type name, and a new
            // timeline's default display name is its owner's display name with surrounding
            // whitespace trimmed.
            timelineTypeRegistry.RegisterTimelineFactory(timelineTypeName, () => new ExchangeCalendarTimeline(timelineType, timelineTypeName, timelineTypeName, timeline => timeline.Owner.DisplayName.Trim()));
            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(timelineTypeName, () => new SingleGroupActivity(null));

            var dayViewLoader = objectBuilder.Build<ExchangeCalendarDayViewLoader>();
            sourceTypeRegistry.RegisterDayViewLoader(timelineTypeName, dayViewLoader);
            sourceTypeRegistry.RegisterWizardFactory(timelineTypeName, serviceLocator.Resolve<AddExchangeCalendarSourceTimelineViewModel>);
            sourceTypeRegistry.RegisterSourceType(new SourceType(timelineTypeName, () => this.translator.Translate(nameTranslationKey), 4)
                .WithHelpTopic(WebTopics.HelpAddExchangeTimeline)
                .WithExternalHelpDisplayName(nameof(Resources.Exchange365_HelpLinkDisplayName))
                .WithSupportIndicator(() => this.translator.Translate(nameof(Resources.ExternalSupport_Disclaimer_Help))));
            sourceTypeRegistry.RegisterActivityFetcher(timelineTypeName, objectBuilder.Build<ExchangeCalendarActivityFetcher>());
        }
    }
}
