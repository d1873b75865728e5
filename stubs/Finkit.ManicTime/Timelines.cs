// Stand-in for the host time tracker's timeline SDK (timeline types, timelines, their registry and
// factories): only the members the calendar plug-ins call. The registry keeps what is registered.
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Plugins.Timelines
{
    /// <summary>A kind of timeline a plug-in adds: its name, owner plug-in and display name.</summary>
    public class TimelineType
    {
        private readonly Func<string> getDisplayName;

        public TimelineType(string pluginId, string name, Func<string> getDisplayName)
        {
            PluginId = pluginId;
            Name = name;
            this.getDisplayName = getDisplayName;
        }

        /// <summary>The form with the read-only flag given at once (as WithIsReadOnly).</summary>
        public TimelineType(string pluginId, string name, Func<string> getDisplayName, bool isReadOnly)
            : this(pluginId, name, getDisplayName)
        {
            IsReadOnly = isReadOnly;
        }

        public string PluginId { get; }
        public string Name { get; }
        public bool IsReadOnly { get; private set; }
        public bool IsSyncing { get; private set; }

        public string GetDisplayName() => getDisplayName();

        public TimelineType WithIsReadOnly(bool isReadOnly)
        {
            IsReadOnly = isReadOnly;
            return this;
        }

        public TimelineType WithSyncing(bool isSyncing)
        {
            IsSyncing = isSyncing;
            return this;
        }
    }

    /// <summary>The user the timeline belongs to; on this machine, the logged-on user.</summary>
    public class TimelineOwner
    {
        public string DisplayName { get; set; }
    }

    /// <summary>A timeline; plug-ins keep their settings in Properties.</summary>
    public class Timeline
    {
        private readonly Func<Timeline, string> getDefaultDisplayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            GenericTypeName = genericTypeName;
            this.getDefaultDisplayName = getDefaultDisplayName;
        }

        public TimelineType TimelineType { get; }
        public string TypeName { get; }
        public string GenericTypeName { get; }
        /// <summary>The source type (ISourceTypeRegistry key) the timeline was added from.</summary>
        public string SourceTypeName { get; set; }
        public string SourceKey { get; set; }
        public string Title { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public TimelineOwner Owner { get; set; } = new TimelineOwner { DisplayName = Environment.UserName };
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        /// <summary>The title, or the type's default name when no title is set; setting it sets the title.</summary>
        public string DisplayName
        {
            get => string.IsNullOrEmpty(Title) ? getDefaultDisplayName(this) : Title;
            set => Title = value;
        }

        /// <summary>The stored value, or default(T) when the key is missing or holds another type.</summary>
        public T GetPropertyValueOrDefault<T>(string key)
        {
            return Properties.TryGetValue(key, out var value) && value is T typed ? typed : default(T);
        }
    }

    public interface ITimelineTypeRegistry
    {
        void RegisterTimelineType(TimelineType timelineType);
        void RegisterTimelineFactory(string timelineTypeName, Func<Timeline> createTimeline);
        void RegisterTimelineEntityFactory<T>(string timelineTypeName, Func<T> createEntity);
    }

    /// <summary>Keeps the registered timeline types and factories, and creates timelines and entities with them.</summary>
    public class TimelineTypeRegistry : ITimelineTypeRegistry, ITimelineFactory, ITimelineEntityFactory
    {
        private readonly Dictionary<string, TimelineType> timelineTypes = new Dictionary<string, TimelineType>();
        private readonly Dictionary<string, Func<Timeline>> timelineFactories = new Dictionary<string, Func<Timeline>>();
        private readonly Dictionary<string, KeyValuePair<Type, Func<object>>> entityFactories = new Dictionary<string, KeyValuePair<Type, Func<object>>>();

        public void RegisterTimelineType(TimelineType timelineType) => timelineTypes[timelineType.Name] = timelineType;

        public void RegisterTimelineFactory(string timelineTypeName, Func<Timeline> createTimeline) => timelineFactories[timelineTypeName] = createTimeline;

        public void RegisterTimelineEntityFactory<T>(string timelineTypeName, Func<T> createEntity) =>
            entityFactories[timelineTypeName] = new KeyValuePair<Type, Func<object>>(typeof(T), () => createEntity());

        public TimelineType GetTimelineType(string timelineTypeName) => timelineTypes.TryGetValue(timelineTypeName, out var type) ? type : null;

        /// <summary>Creates a timeline with the factory registered for the type; the schema name picks the host's storage, which the stand-in does not keep.</summary>
        public Timeline CreateTimeline(string typeName, string schemaName)
        {
            if (!timelineFactories.TryGetValue(typeName, out var createTimeline))
                throw new InvalidOperationException("No timeline factory is registered for " + typeName);
            return createTimeline();
        }

        /// <summary>The entity the timeline's type registered when it is a T (activities); otherwise a new T (groups).</summary>
        public T Create<T>(Timeline timeline)
        {
            if (entityFactories.TryGetValue(timeline.TypeName, out var factory) && typeof(T).IsAssignableFrom(factory.Key))
                return (T)factory.Value();
            return (T)Activator.CreateInstance(typeof(T));
        }
    }
}

namespace Finkit.ManicTime.Common
{
    public interface ITimelineFactory
    {
        Timeline CreateTimeline(string typeName, string schemaName);
    }
}

namespace Finkit.ManicTime.Plugins
{
    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline);
    }
}
