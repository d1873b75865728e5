using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timing;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The reads MigrationStartupService makes under its own names: each reads through the reader's
    /// methods and gives the values in the shape the new storage takes.
    /// </summary>
    public partial class SourceDatabaseReader
    {
        /// <summary>Null when the setting was never saved.</summary>
        public int? GetDayFavoritesCountFromSourceDatabase(CancellationToken cancellationToken)
        {
            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(GetDayFavoritesCountFromSourceDatabase)}"))
            using (var connection = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var value = connection.ExecuteScalar<string>("SELECT [Value] FROM [ApplicationSetting] WHERE [Key] = @key",
                    new { key = "Options.Common.DayFavoritesCount" });
                return value == null ? (int?)null : int.Parse(value);
            }
        }

        /// <summary>
        /// The servers as settings of the new storage, and the id of the first one as the primary
        /// server; each source server id is mapped to the server's address.
        /// </summary>
        public Tuple<int?, SettingsServerDto[]> ReadSettingsServers(ISettingsTarget settingsTarget, MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            var servers = GetAllServers(cancellationToken).ToArray();
            foreach (var server in servers)
                migrationInfo.SourceServerIdToTargetServerIdMap[server.ServerId] = server.Url;

            return Tuple.Create(
                servers.Select(x => (int?)x.ServerId).FirstOrDefault(),
                servers.Select(x => new SettingsServerDto { ServerUrl = x.Url, ServerServiceType = ServerServiceType.Apps }).ToArray());
        }

        /// <summary>
        /// The recent searches of the timelines that were migrated, with their new timeline ids;
        /// null when none were saved.
        /// </summary>
        public SourceRecentSearches ReadRecentSearches(MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            var recentSearches = GetRecentSearches(cancellationToken);
            if (recentSearches == null)
                return null;

            var timelines = migrationInfo.SourceTimelineIdToTargetTimelineMap;
            return new SourceRecentSearches
            {
                Searches = (recentSearches.Searches ?? Enumerable.Empty<SourceRecentSearch>())
                    .Where(x => timelines.ContainsKey(x.TimelineId))
                    .Select(x => new SourceRecentSearch { SearchText = x.SearchText, TimelineId = timelines[x.TimelineId].TimelineId })
                    .ToArray()
            };
        }

        /// <summary>Each tag source instance with its source id.</summary>
        public IEnumerable<Tuple<int, TagSourceInstanceDocument>> ReadTagSourceInstances(MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            return GetAllTagSources(cancellationToken)
                .Select(x => Tuple.Create(x.DocumentId, new TagSourceInstanceDocument
                {
                    ServiceProviderId = x.ServiceProviderId,
                    Name = x.Name,
                    StartingTags = x.StartingTags,
                    IsApprovedTagSource = x.IsApprovedTagSource,
                    SerializedSettings = x.SerializedSettings
                }))
                .ToArray();
        }

        /// <summary>The cached tags of each tag source instance that was saved, under the instance's new id.</summary>
        public IEnumerable<TagCombinationListDto> ReadTagCombinationLists(Dictionary<int, int> tagSourceInstanceIds, CancellationToken cancellationToken)
        {
            return GetAllTagSourcesCacheDocuments(cancellationToken)
                .Where(x => tagSourceInstanceIds.ContainsKey(x.TagSourceInstanceId))
                .Select(x => new TagCombinationListDto
                {
                    TagCombinationListId = tagSourceInstanceIds[x.TagSourceInstanceId],
                    CacheTimestamp = x.Timestamp,
                    TagCombinations = (x.Tags ?? new SourceTagSourceItem[0]).Select(t => new TagCombinationDto(t.Tags, t.Notes)).ToArray()
                })
                .ToArray();
        }
    }
}
