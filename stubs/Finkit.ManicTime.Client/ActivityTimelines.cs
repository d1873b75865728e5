// Stand-in for the host time tracker's source types and their registry: only the members the
// calendar plug-ins call. The registry keeps what is registered, so a host can fetch and call it.
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    /// <summary>How a kind of timeline source is offered to the user (name, order, help).</summary>
    public class SourceType
    {
        private readonly Func<string> getDisplayName;

        public SourceType(string name, Func<string> getDisplayName, int order)
        {
            Name = name;
            this.getDisplayName = getDisplayName;
            Order = order;
        }

        public SourceType(string name, Func<string> getDisplayName, int order, string helpTopic, string helpPath, Version version, Func<string> getDescription)
            : this(name, getDisplayName, order)
        {
            HelpTopic = helpTopic;
            HelpPath = helpPath;
            Version = version;
            GetDescription = getDescription;
        }

        public string Name { get; }
        public int Order { get; }
        public string HelpTopic { get; private set; }
        public string HelpPath { get; }
        public Version Version { get; }
        public Func<string> GetDescription { get; }
        public string RibbonToolTipFile { get; private set; }
        public string ExternalHelpDisplayName { get; private set; }
        public Func<string> GetAddSourceTimelineHelpTitle { get; private set; }
        public Func<string> GetSupportIndicator { get; private set; }

        public string GetDisplayName() => getDisplayName();

        public SourceType WithHelpTopic(string helpTopic)
        {
            HelpTopic = helpTopic;
            return this;
        }

        public SourceType WithRibbonToolTipFile(string fileName)
        {
            RibbonToolTipFile = fileName;
            return this;
        }

        public SourceType WithExternalHelpDisplayName(string displayName)
        {
            ExternalHelpDisplayName = displayName;
            return this;
        }

        public SourceType WithAddSourceTimelineHelpTitle(Func<string> getTitle)
        {
            GetAddSourceTimelineHelpTitle = getTitle;
            return this;
        }

        public SourceType WithSupportIndicator(Func<string> getSupportIndicator)
        {
            GetSupportIndicator = getSupportIndicator;
            return this;
        }
    }

    public interface ISourceTypeRegistry
    {
        void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader dayViewLoader);
        void RegisterWizardFactory(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> createWizard);
        void RegisterSourceType(SourceType sourceType);
        void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher activityFetcher);
    }
}

namespace Finkit.ManicTime.Client
{
    /// <summary>Keeps what plug-ins register per source type name.</summary>
    public class SourceTypeRegistry : ISourceTypeRegistry
    {
        private readonly Dictionary<string, IDayViewLoader> dayViewLoaders = new Dictionary<string, IDayViewLoader>();
        private readonly Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>> wizardFactories = new Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>>();
        private readonly Dictionary<string, SourceType> sourceTypes = new Dictionary<string, SourceType>();
        private readonly Dictionary<string, IActivityFetcher> activityFetchers = new Dictionary<string, IActivityFetcher>();

        public void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader dayViewLoader) => dayViewLoaders[sourceTypeName] = dayViewLoader;

        public void RegisterWizardFactory(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> createWizard) => wizardFactories[sourceTypeName] = createWizard;

        public void RegisterSourceType(SourceType sourceType) => sourceTypes[sourceType.Name] = sourceType;

        public void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher activityFetcher) => activityFetchers[sourceTypeName] = activityFetcher;

        public IDayViewLoader GetDayViewLoader(string sourceTypeName) => Get(dayViewLoaders, sourceTypeName);

        public Func<WizardModel<TimelineEditorWizardState>> GetWizardFactory(string sourceTypeName) => Get(wizardFactories, sourceTypeName);

        public SourceType GetSourceType(string sourceTypeName) => Get(sourceTypes, sourceTypeName);

        public IActivityFetcher GetActivityFetcher(string sourceTypeName) => Get(activityFetchers, sourceTypeName);

        private static T Get<T>(Dictionary<string, T> registered, string sourceTypeName) =>
            registered.TryGetValue(sourceTypeName, out var value) ? value : default(T);
    }
}
