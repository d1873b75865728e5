/*
 * Maps a server timeline's source address of the form id?key onto the target by replacing the
 * numeric id through the migration's server map; any failed check returns false with the address
 * unchanged.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using System;
using System.Linq;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ServerTimeline
{
    public static class ServerTimelineHelper
    {
        public static bool MigrateTargetValues(SourceTimeline sourceTimeline, out string timelineKey, out string sourceAddress, MigrationInfo migrationInfo)
        {
            timelineKey = null;
            sourceAddress = sourceTimeline.SourceAddress;
            var sourceArray = sourceAddress.Split('?');
            int timelineId;
            string timelineKeyValue = null;
            if (sourceArray.Length != 2)
                return false;
            if (!int.TryParse(sourceArray[0], out timelineId))
                return false;
            if (!migrationInfo.SourceServerIdToTargetServerIdMap.TryGetValue(timelineId, out timelineKeyValue))
                return false;

            var timelineKeyq = sourceArray[1];
            // The key is set before the duplicate check, so a false return there still hands it
            // out, while earlier failures leave it null.
            timelineKey = timelineKeyq;
            if (migrationInfo.SourceTimelineIdToTargetTimelineMap.Values.Any(x => x.TimelineKey == timelineKeyq))
                return false;

            // For example 12?abc, with 12 mapped to srv, becomes srv?abc.
            sourceAddress = $"{timelineKeyValue}?{timelineKey}";
            return true;
        }
    }
}
