using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins;
using Newtonsoft.Json;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Databases.Sql.Timelines.Dto;
using Shared.Storage.DocumentDb;
using Shared.Storage.Timelines.ChangeLogs;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    public partial class TargetCoreDatabase
    {
        public TargetCoreDatabase(SqlDocumentDatabase db, ISqlTimelineDatabaseProvider sqlTimelineDatabaseProvider)
        {
            this.db = db;
            this.sqlTimelineDatabaseProvider = sqlTimelineDatabaseProvider;

            db.Configure(DocumentConfiguration.Create<ChangeLogDto>()
                .WithId(x => x.Id)
                .WithKey(x => x.Key)
                .WithDocumentMetadata((x, metadata) =>
                {
                    x.Id = System.Convert.ToInt32(metadata.Id);
                    return x;
                }));
            db.Configure(DocumentConfiguration.Create<EnvironmentDocument>()
                .WithKey(x => x.Id));
            db.Configure(DocumentConfiguration.Create<ViewTimeline>()
                .WithId(x => x.TimelineId)
                .WithKey(x => x.TimelineKey)
                .WithDocumentMetadata((x, metadata) =>
                {
                    x.TimelineId = System.Convert.ToInt32(metadata.Id);
                    x.Timestamp = metadata.Timestamp;
                    x.UpdatedUtcTime = metadata.UpdatedUtcTime;
                    return x;
                }));
            db.Configure(DocumentConfiguration.Create<SourceDatabaseFiles>());
        }

        /// <summary>
        /// The values the new timeline is created with; false when the timeline is not migrated. The
        /// plugin's properties are kept as JSON.
        /// </summary>
        private bool MapSourceToTargetTimeline(SourceTimeline sourceTimeline, string timelineKey, MigrationInfo migrationInfo,
            out string sourceKey, out string dataTableKey, out string targetKey, out string json)
        {
            var migrated = TimelinePluginsHelper.MigrateTargetValues(sourceTimeline, timelineKey, migrationInfo,
                out targetKey, out sourceKey, out dataTableKey, out var properties);
            json = properties == null ? null : JsonConvert.SerializeObject(properties);
            return migrated;
        }

        /// <summary>Records which files the old database consisted of.</summary>
        public Task SetSourceDatabaseFilesAsync(IDatabaseTransaction transaction, string[] files, CancellationToken cancellationToken)
        {
            return db.CreateAsync(transaction, new SourceDatabaseFiles { Files = files }, cancellationToken);
        }

        /// <summary>Runs a statement that takes one value, @value.</summary>
        public Task<int> ExecuteAsync(IDatabaseTransaction transaction, string sql, int value, CancellationToken cancellationToken)
        {
            return transaction.ExecuteCommandAsync(sql, new[] { DbQueryParameter.Create("@value", value) }, cancellationToken);
        }

        /// <summary>True for an entity type that the change log does not hold.</summary>
        public static bool IsNotChangeLog(EntityType entityType) => !System.Enum.IsDefined(typeof(EntityType), entityType);

        public class SourceDatabaseFiles
        {
            public string[] Files { get; set; }
        }
    }

    /// <summary>Upsert of a named value in the Sequence table.</summary>
    public static class SequenceScripts
    {
        public const string UpdateSequence = "UPDATE Sequence SET Value = @value WHERE Name = @name";
        public const string InsertSequence = "INSERT INTO Sequence (Name, Value) VALUES (@name, @value)";
    }
}
