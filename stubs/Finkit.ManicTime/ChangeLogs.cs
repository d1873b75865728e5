// Stand-in for the maker's timeline storage (timelines, change logs, their schemas and the entity-key
// index) and for the device information the migrator takes: only the members the migrator calls.
// Change logs are written to the SQLite tables of the storage stand-in (Storage.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Newtonsoft.Json;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Databases.Sql.Timelines.Dto;
using Shared.Storage.DocumentDb;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace Finkit.ManicTime.Shared
{
    public class Pair<T1, T2>
    {
    }

    public class Triple<T1, T2, T3>
    {
    }
}

namespace Finkit.ManicTime.Shared.DeviceInformation
{
    public interface IDeviceInfoReader
    {
    }

    public class DeviceInfoReader : IDeviceInfoReader
    {
    }
}

namespace Shared.Storage.Timelines
{
    /// <summary>A timeline of the new storage; its change log has the same key.</summary>
    public class Timeline
    {
        public int Id { get; set; }
        public string TimelineKey { get; set; }
        public string SchemaName { get; set; }
    }

    public interface ITimelineService
    {
        /// <summary>Creates a timeline of the schema with a new key, and its change log.</summary>
        Task<Timeline> CreateTimelineAsync(IDatabaseTransaction transaction, string schemaName, CancellationToken cancellationToken);
    }

    public class TimelineService : ITimelineService
    {
        private readonly SqlTimelineDatabaseProvider provider = new SqlTimelineDatabaseProvider();
        private readonly SqlDocumentDatabase db;
        private int lastId;

        public TimelineService(SqlDocumentDatabase db)
        {
            this.db = db;
            db.Configure(DocumentConfiguration.Create<ChangeLogDto>()
                .WithId(x => x.Id)
                .WithKey(x => x.Key)
                .WithDocumentMetadata((x, metadata) =>
                {
                    x.Id = Convert.ToInt32(metadata.Id);
                    return x;
                }));
        }

        public async Task<Timeline> CreateTimelineAsync(IDatabaseTransaction transaction, string schemaName, CancellationToken cancellationToken)
        {
            var timeline = new Timeline { Id = Interlocked.Increment(ref lastId), TimelineKey = Guid.NewGuid().ToString("N"), SchemaName = schemaName };
            await transaction.ExecuteCommandAsync(provider.GetCreateChangeLogTablesSql(timeline.TimelineKey), new DbQueryParameter[0], cancellationToken).ConfigureAwait(false);
            var changeLog = new ChangeLog(timeline.TimelineKey, provider.GetChangeLogDataTable(timeline.TimelineKey).Name);
            await db.CreateAsync(transaction, new ChangeLogDto { Key = changeLog.Key, ChangeLog = changeLog }, cancellationToken).ConfigureAwait(false);
            return timeline;
        }
    }

    public class TimelinesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<TimelineService>().As<ITimelineService>().SingleInstance();
            builder.RegisterType<ChangeLogEntityKeyIndexDatabase>().As<IChangeLogEntityKeyIndexDatabase>();
            builder.RegisterType<Finkit.ManicTime.Shared.DeviceInformation.DeviceInfoReader>().As<Finkit.ManicTime.Shared.DeviceInformation.IDeviceInfoReader>();
        }
    }
}

namespace Shared.Storage.Timelines.ChangeLogs
{
    /// <summary>A change log: its key, its data table and the range of sequences it holds.</summary>
    public class ChangeLog
    {
        public string Key { get; }
        public string TableName { get; }
        public RandomSequence FirstSequence { get; }
        public RandomSequence LastSequence { get; }
        public RandomSequence SyncedSequence { get; }
        public int MaxSequence { get; }

        [JsonConstructor]
        public ChangeLog(string key, string tableName, RandomSequence firstSequence = null, RandomSequence lastSequence = null, RandomSequence syncedSequence = null, int maxSequence = 0)
        {
            Key = key;
            TableName = tableName;
            FirstSequence = firstSequence;
            LastSequence = lastSequence;
            SyncedSequence = syncedSequence;
            MaxSequence = maxSequence;
        }

        public ChangeLog WithSequences(RandomSequence firstSequence, RandomSequence lastSequence, RandomSequence syncedSequence) =>
            new ChangeLog(Key, TableName, firstSequence, lastSequence, syncedSequence, MaxSequence);

        public ChangeLog WithMaxSequence(int maxSequence) =>
            new ChangeLog(Key, TableName, FirstSequence, LastSequence, SyncedSequence, maxSequence);
    }

    /// <summary>A position in a change log; each change takes the next one.</summary>
    public class RandomSequence
    {
        public int Value { get; }

        public RandomSequence(int value)
        {
            Value = value;
        }
    }

    public static class RandomSequenceExtensions
    {
        /// <summary>The sequence after this one; the first one when there is none yet.</summary>
        public static RandomSequence Next(this RandomSequence sequence) => new RandomSequence(sequence == null ? 1 : sequence.Value + 1);
    }

    public enum EntityType
    {
        Activity,
        Group,
        GroupList,
        Folder,
    }

    public static class EntityTypes
    {
        public const EntityType Activity = EntityType.Activity;
        public const EntityType Group = EntityType.Group;
        public const EntityType GroupList = EntityType.GroupList;
        public const EntityType Folder = EntityType.Folder;
    }

    /// <summary>The named values of one entity.</summary>
    public class EntityValues
    {
        [JsonProperty]
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public EntityValues With(string name, object value)
        {
            values[name] = value;
            return this;
        }

        public T GetValue<T>(string name) => values.TryGetValue(name, out var value) ? (T)value : default(T);
    }

    /// <summary>One created entity in a change log.</summary>
    public class Change
    {
        public RandomSequence RandomSequence { get; }
        public EntityType EntityType { get; }
        public int EntityId { get; }
        public EntityValues Values { get; }

        public Change(RandomSequence randomSequence, EntityType entityType, int entityId, EntityValues values)
        {
            RandomSequence = randomSequence;
            EntityType = entityType;
            EntityId = entityId;
            Values = values;
        }
    }

    public static class DbStorageBindingProvider
    {
        /// <summary>The changes as UTF-8 JSON, the content of one change-log data row.</summary>
        public static byte[] SerializeChanges(Change[] changes) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(changes));
    }
}

namespace Shared.Storage.Timelines.ChangeLogs.Schema
{
    public class ChangeLogSchemaName
    {
        public string Name { get; }

        public ChangeLogSchemaName(string name)
        {
            Name = name;
        }
    }

    public class ChangeLogTimeline
    {
        public string Key { get; }

        public ChangeLogTimeline(string key)
        {
            Key = key;
        }
    }

    public class EntitySchema
    {
        /// <summary>The value that identifies an entity of this type; null when it has none.</summary>
        public string KeyPropertyName { get; }

        public EntitySchema(string keyPropertyName)
        {
            KeyPropertyName = keyPropertyName;
        }
    }

    /// <summary>The change log of one kind of timeline: its names and the key of each entity type.</summary>
    public class ChangeLogSchema
    {
        public ChangeLogSchemaName Key { get; }
        public ChangeLogSchemaName Definition { get; }
        public ChangeLogTimeline Timeline { get; }
        public IReadOnlyDictionary<EntityType, EntitySchema> Entities { get; }

        public ChangeLogSchema(string timelineKey, string name)
        {
            Key = new ChangeLogSchemaName(timelineKey);
            Definition = new ChangeLogSchemaName(name);
            Timeline = new ChangeLogTimeline(timelineKey);
            Entities = new Dictionary<EntityType, EntitySchema>
            {
                { EntityType.Activity, new EntitySchema(null) },
                { EntityType.Group, new EntitySchema("Key") },
                { EntityType.GroupList, new EntitySchema("GroupIds") },
                { EntityType.Folder, new EntitySchema("Key") },
            };
        }
    }

    public static class ChangeLogSchemas
    {
        public static readonly ChangeLogSchema Application = new ChangeLogSchema("ManicTime/Applications", "Applications");
        public static readonly ChangeLogSchema Document = new ChangeLogSchema("ManicTime/Documents", "Documents");
        public static readonly ChangeLogSchema ComputerUsage = new ChangeLogSchema("ManicTime/ComputerUsage", "ComputerUsage");
        public static readonly ChangeLogSchema Tags = new ChangeLogSchema("ManicTime/Tags", "Tags");

        /// <summary>Every schema, to find the one of a timeline.</summary>
        public static readonly ChangeLogSchema[] All = { Application, Document, ComputerUsage, Tags };
    }
}

namespace Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey
{
    /// <summary>Where the entity with a key stands in a change log.</summary>
    public class EntityKeyItem
    {
        public EntityType EntityType { get; }
        public string Key { get; }
        public int Sequence { get; }
        public int EntityId { get; }

        public EntityKeyItem(EntityType entityType, string key, int sequence, int entityId)
        {
            EntityType = entityType;
            Key = key;
            Sequence = sequence;
            EntityId = entityId;
        }
    }

    public interface IChangeLogEntityKeyIndexDatabase
    {
        Task SaveAsync(IDatabaseTransaction transaction, ChangeLog changeLog, EntityKeyItem[] entityKeys, CancellationToken cancellationToken);
    }

    /// <summary>Keeps the entity keys of the change logs in one table.</summary>
    public class ChangeLogEntityKeyIndexDatabase : IChangeLogEntityKeyIndexDatabase
    {
        public async Task SaveAsync(IDatabaseTransaction transaction, ChangeLog changeLog, EntityKeyItem[] entityKeys, CancellationToken cancellationToken)
        {
            await transaction.ExecuteCommandAsync(
                "CREATE TABLE IF NOT EXISTS EntityKeyIndex (ChangeLogKey TEXT, EntityType INTEGER, Key TEXT, Sequence INTEGER, EntityId INTEGER)",
                new DbQueryParameter[0], cancellationToken).ConfigureAwait(false);
            await transaction.InsertAsync(
                new DbTable("EntityKeyIndex", "ChangeLogKey", "EntityType", "Key", "Sequence", "EntityId"),
                entityKeys.Select(x => new DbRow(changeLog.Key, (int)x.EntityType, x.Key, x.Sequence, x.EntityId)).ToArray(),
                cancellationToken).ConfigureAwait(false);
        }
    }
}
