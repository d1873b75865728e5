/*
 * Chooses target values for one migrated timeline by its source type name. It first fills every
 * output with a default taken from the source timeline or the given key, then hands the source
 * text or timeline to the helper for that type, which overwrites only the outputs it takes. The
 * chosen helper's result is returned, and a type with no helper keeps the defaults and returns
 * true.
 */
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

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins
{
    using HistoryEntities = Source.HistoryEntities;
    using SourceTimeline = Source.SourceTimeline;

    public static class TimelinePluginsHelper
    {
        public static bool MigrateTargetValues(SourceTimeline sourceTimeline, string timelineKey, MigrationInfo migrationInfo, out string viewTimelineKey, out string sourceAddress, out string schemaName, out Dictionary<string, object> properties)
        {
            // The defaults are set before the switch because every out parameter must be assigned
            // on each path, and they remain for any output the chosen helper does not take;
            // properties stays null unless a helper fills it.
            viewTimelineKey = timelineKey;
            schemaName = sourceTimeline.GenericTypeName;
            properties = null;
            sourceAddress = sourceTimeline.SourceAddress;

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
                    // ServerTimelineHelper sets the key to null before its first check, so an
                    // address that fails its early checks yields a null view timeline key instead
                    // of the one passed in.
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
