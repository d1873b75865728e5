using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.AutoTagTimeline;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeConversationHistoryCalls;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.GoogleCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.Moves;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.OutlookCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ServerTimeline;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.SkypeCalls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    public class ViewTimeline
    {
        public int TimelineId { get; set; }
        public string TimelineKey { get; set; }
        public string SchemaName { get; set; }
        public string BaseSchemaName { get; set; }
        public string DisplayName { get; set; }
        public int DisplayOrder { get; set; }
        public string SourceType { get; set; }
        public string SourceAddress { get; set; }
        public int UpdateInterval { get; set; }
        public string Timestamp { get; set; }
        public DateTime UpdatedUtcTime { get; set; }
        public Dictionary<string, object> Properties { get; set; }
        public string TimelineType { get; set; }
        public string SourceKey { get; set; }
        public string TargetKey { get; set; }
        public string Name { get; set; }
        public string ClientPlugin { get; set; }
        public string EntityData { get; set; }
        public string AccessLog { get; set; }
        public string DataTableKey { get; set; }
        public bool SyncChangesEnabled { get; set; }
        public string CustomData { get; set; }
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins
{
    using HistoryEntities = Source.HistoryEntities;
    using SourceTimeline = Source.SourceTimeline;

    /// <summary>
    /// Maps one old timeline onto the values the new timeline is created with, choosing the plugin
    /// helper by the old schema name.
    /// </summary>
    public static class TimelinePluginsHelper
    {
        /// <summary>
        /// Returns false when the timeline should not be migrated; the out values are then whatever
        /// was set before the failing step.
        /// </summary>
        public static bool MigrateTargetValues(SourceTimeline sourceTimeline, string timelineKey, MigrationInfo migrationInfo, out string viewTimelineKey, out string sourceAddress, out string schemaName, out Dictionary<string, object> properties)
        {
            // Defaults come first so schemas with no case here still return true with the passed
            // key, the base schema, the old address and null properties.
            viewTimelineKey = timelineKey;
            schemaName = sourceTimeline.GenericTypeName;
            properties = null;
            sourceAddress = sourceTimeline.SourceAddress;

            // Each case overwrites only its own out values and keeps the defaults for the rest, so
            // Skype calls keep the key and address but change the schema.
            switch (sourceTimeline.TypeName)
            {
                case HistoryEntities.GoogleCalendarCom:
                    return GoogleCalendarHelper.MigrateTargetValues(sourceTimeline.TextData, out viewTimelineKey, out properties);
                case HistoryEntities.MovesApp:
                    return MovesHelper.MigrateTargetValues(sourceTimeline.TextData, out properties);
                case HistoryEntities.OutlookCalendar:
                    return OutlookCalendarHelper.MigrateTargetValues(sourceTimeline.TextData, out properties);
                case HistoryEntities.SkypeCalls:
                    return SkypeCallsHelper.MigrateTargetValues(out schemaName);
                case HistoryEntities.ServerTimeline:
                    // Server timelines may rewrite both key and address, and are the only case
                    // here that can return false.
                    return ServerTimelineHelper.MigrateTargetValues(sourceTimeline, out viewTimelineKey, out sourceAddress, migrationInfo);
                case HistoryEntities.ExchangeConversationHistoryCalls:
                    return ExchangeConversationHistoryCallsHelper.MigrateTargetValues(sourceTimeline.TextData, out properties);
                case HistoryEntities.ExchangeCalendar:
                    return ExchangeCalendarHelper.MigrateTargetValues(sourceTimeline.TextData, out properties);
                case HistoryEntities.AutoTagTimeline:
                    return AutoTagTimelineHelper.MigrateTargetValues(sourceTimeline.TextData, out properties);
            }

            return true;
        }
    }
}
