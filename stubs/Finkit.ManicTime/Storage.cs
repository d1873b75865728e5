// Stand-in for the maker's storage library (Shared.Storage.*) on SQLite (Microsoft.Data.Sqlite):
// storage configuration, database initialisation (the target schema), transactions, sequences and a
// JSON document store. Only the members the migrator calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.StartupServices;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DocumentDb;
using Shared.Storage.Sqlite;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;

namespace Shared.Storage
{
    /// <summary>Points the SQLite provider at the storage the settings name.</summary>
    public class StorageConfigurationService : IStartupService
    {
        private readonly GlobalAppSettings settings;
        private readonly SqliteDatabaseProvider provider;

        public StorageConfigurationService(GlobalAppSettings settings, SqliteDatabaseProvider provider)
        {
            this.settings = settings;
            this.provider = provider;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            var snapshot = settings.GetSnapshot();
            if (!string.Equals(snapshot.GetValue(ConfigurationKeys.StorageProvider) as string, "Sqlite", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException($"Storage provider '{snapshot.GetValue(ConfigurationKeys.StorageProvider)}' is not supported.");
            provider.Configure((string)snapshot.GetValue(ConfigurationKeys.StorageConnectionString));
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.FromResult(true);
    }

    /// <summary>Registers the storage stand-in's services.</summary>
    public class StorageModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<GlobalAppSettings>().SingleInstance();
            builder.RegisterType<TempFileHandler>().SingleInstance();
            builder.RegisterType<StartupServiceRegistry>().As<IStartupServiceRegistry>().SingleInstance();
            builder.RegisterType<StartupServiceController>().SingleInstance();
            builder.RegisterType<SqliteConnectionStringFactory>().As<ISqliteConnectionStringFactory>();
            // One provider: the storage configuration sets the database that every later user opens.
            builder.RegisterType<SqliteDatabaseProvider>().AsSelf().As<ISqliteDatabaseProvider>().SingleInstance();
            builder.RegisterType<StorageConfigurationService>();
            builder.RegisterType<DatabaseInitializationService>();
            builder.RegisterType<SqliteDocumentDatabaseProvider>();
            builder.RegisterType<SqliteSequence>();
            builder.RegisterType<SqlTimelineDatabaseProvider>().As<ISqlTimelineDatabaseProvider>();
            builder.Register(x => x.Resolve<SqliteDatabaseProvider>().Create()).As<ISqlDatabase>();
        }
    }
}

namespace Shared.Storage.DatabaseInitialization
{
    /// <summary>Creates the target schema in the configured database.</summary>
    public class DatabaseInitializationService : IStartupService
    {
        public const string Schema =
            "CREATE TABLE IF NOT EXISTS Sequence (Name TEXT PRIMARY KEY, Value INTEGER NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS Document (Id INTEGER PRIMARY KEY, Type TEXT NOT NULL, Key TEXT, IndexValue TEXT, Timestamp TEXT, UpdatedUtcTime TEXT, Content TEXT NOT NULL);" +
            "CREATE INDEX IF NOT EXISTS IX_Document_Type_Key ON Document (Type, Key);";

        private readonly SqliteDatabaseProvider provider;

        public DatabaseInitializationService(SqliteDatabaseProvider provider)
        {
            this.provider = provider;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            using (var transaction = await provider.Create().BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                await transaction.ExecuteCommandAsync(Schema, new DbQueryParameter[0], cancellationToken).ConfigureAwait(false);
                transaction.Commit();
            }
            return StartupServiceStartResult.Success;
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.FromResult(true);
    }
}

namespace Shared.Storage.Sqlite
{
    public interface ISqliteConnectionStringFactory
    {
        string Create(string path, string password, bool createIfMissing);
    }

    public class SqliteConnectionStringFactory : ISqliteConnectionStringFactory
    {
        public string Create(string path, string password, bool createIfMissing)
        {
            // No pooling: the file is closed as soon as a transaction ends, so it can be moved.
            return new SqliteConnectionStringBuilder
            {
                DataSource = path,
                Mode = createIfMissing ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite,
                Pooling = false
            }.ToString();
        }
    }

    public interface ISqliteDatabaseProvider
    {
        ISqlDatabase Create();
    }

    /// <summary>Opens SQLite databases; Create() opens the one the storage configuration chose.</summary>
    public class SqliteDatabaseProvider : ISqliteDatabaseProvider
    {
        public string ConnectionString { get; private set; }

        public void Configure(string connectionString) => ConnectionString = connectionString;

        public ISqlDatabase Create() => Create(ConnectionString ?? throw new InvalidOperationException("Storage is not configured."));

        public ISqlDatabase Create(string connectionString) => new SqliteSqlDatabase(connectionString);
    }

    public class SqliteSqlDatabase : ISqlDatabase
    {
        private readonly string connectionString;

        public SqliteSqlDatabase(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public Task<IDatabaseTransaction> BeginTransactionAsync(CancellationToken cancellationToken)
        {
            var connection = new SqliteConnection(connectionString);
            connection.Open();
            return Task.FromResult<IDatabaseTransaction>(new SqliteDatabaseTransaction(connection));
        }
    }

    /// <summary>One connection and one transaction; disposing without Commit rolls back.</summary>
    public class SqliteDatabaseTransaction : IDatabaseTransaction
    {
        private readonly SqliteConnection connection;
        private readonly SqliteTransaction transaction;

        public SqliteDatabaseTransaction(SqliteConnection connection)
        {
            this.connection = connection;
            transaction = connection.BeginTransaction();
        }

        public SqliteCommand CreateCommand(string sql, IEnumerable<DbQueryParameter> parameters)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            foreach (var parameter in parameters)
                command.Parameters.AddWithValue(parameter.Name.StartsWith("@") ? parameter.Name : "@" + parameter.Name, parameter.Value ?? DBNull.Value);
            return command;
        }

        public async Task<int> ExecuteCommandAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken)
        {
            using (var command = CreateCommand(sql, parameters))
                return await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task InsertAsync(DbTable table, DbRow[] rows, CancellationToken cancellationToken)
        {
            var sql = $"INSERT INTO {table.Name} ({string.Join(", ", table.Columns)}) VALUES ({string.Join(", ", table.Columns.Select((c, i) => "@p" + i))})";
            foreach (var row in rows)
                await ExecuteCommandAsync(sql, row.Values.Select((v, i) => DbQueryParameter.Create("p" + i, v)).ToArray(), cancellationToken).ConfigureAwait(false);
        }

        public void Commit() => transaction.Commit();

        public void Dispose()
        {
            transaction.Dispose();
            connection.Dispose();
        }
    }
}

namespace Shared.Storage.Sqlite.Sequences
{
    /// <summary>Named counters in the Sequence table.</summary>
    public class SqliteSequence
    {
        public async Task<int> NextAsync(SqliteDatabaseTransaction transaction, string name, CancellationToken cancellationToken)
        {
            var parameters = new[] { DbQueryParameter.Create("name", name) };
            if (await transaction.ExecuteCommandAsync("UPDATE Sequence SET Value = Value + 1 WHERE Name = @name", parameters, cancellationToken).ConfigureAwait(false) == 0)
                await transaction.ExecuteCommandAsync("INSERT INTO Sequence (Name, Value) VALUES (@name, 1)", parameters, cancellationToken).ConfigureAwait(false);
            using (var command = transaction.CreateCommand("SELECT Value FROM Sequence WHERE Name = @name", parameters))
                return Convert.ToInt32(await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false));
        }
    }
}

namespace Shared.Storage.Sqlite.DocumentDb
{
    public class SqliteDocumentDatabaseProvider
    {
        private readonly SqliteDatabaseProvider provider;

        public SqliteDocumentDatabaseProvider(SqliteDatabaseProvider provider)
        {
            this.provider = provider;
        }

        public SqlDocumentDatabase Create(SqliteSequence sequence) => new SqlDocumentDatabase(provider, sequence);
    }
}

namespace Shared.Storage.Databases
{
    public interface IDatabaseTransaction : IDisposable
    {
        /// <summary>Returns the number of rows changed.</summary>
        Task<int> ExecuteCommandAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken);

        Task InsertAsync(DbTable table, DbRow[] rows, CancellationToken cancellationToken);

        void Commit();
    }

    public class DbQueryParameter
    {
        public string Name { get; }
        public object Value { get; }

        private DbQueryParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>The name with or without the leading '@'.</summary>
        public static DbQueryParameter Create(string name, object value) => new DbQueryParameter(name, value);
    }

    public class DbTable
    {
        public string Name { get; }
        public string[] Columns { get; }

        public DbTable(string name, params string[] columns)
        {
            Name = name;
            Columns = columns;
        }
    }

    public class DbRow
    {
        public object[] Values { get; }

        public DbRow(params object[] values)
        {
            Values = values;
        }
    }
}

namespace Shared.Storage.Databases.Sql
{
    public interface ISqlDatabase
    {
        Task<IDatabaseTransaction> BeginTransactionAsync(CancellationToken cancellationToken);
    }
}

namespace Shared.Storage.Databases.Sql.Timelines
{
    public interface ISqlTimelineDatabaseProvider
    {
        /// <summary>The table (Id, Content) that holds a change log's content rows.</summary>
        DbTable GetChangeLogDataTable(string changeLogKey);

        /// <summary>The table (Sequence, ContentId) that holds a change log's changes.</summary>
        string GetChangeLogChangesTableName(string changeLogKey);
    }

    public class SqlTimelineDatabaseProvider : ISqlTimelineDatabaseProvider
    {
        public DbTable GetChangeLogDataTable(string changeLogKey) => new DbTable($"[ChangeLogData_{changeLogKey}]", "Id", "Content");

        public string GetChangeLogChangesTableName(string changeLogKey) => $"[ChangeLogChanges_{changeLogKey}]";

        /// <summary>Creates both tables of a change log.</summary>
        public string GetCreateChangeLogTablesSql(string changeLogKey) =>
            $"CREATE TABLE IF NOT EXISTS {GetChangeLogDataTable(changeLogKey).Name} (Id INTEGER PRIMARY KEY, Content BLOB);" +
            $"CREATE TABLE IF NOT EXISTS {GetChangeLogChangesTableName(changeLogKey)} (Sequence INTEGER NOT NULL, ContentId INTEGER NOT NULL);";
    }
}

namespace Shared.Storage.DocumentDb
{
    public class DocumentMetadata
    {
        public object Id { get; set; }
        public string Timestamp { get; set; }
        public DateTime UpdatedUtcTime { get; set; }
    }

    public static class DocumentConfiguration
    {
        public static DocumentConfiguration<T> Create<T>() => new DocumentConfiguration<T>();
    }

    /// <summary>How a document type is stored: name, id, key, index and the metadata it takes back.</summary>
    public class DocumentConfiguration<T>
    {
        public string Name { get; private set; } = typeof(T).Name;
        internal Func<T, int> Id { get; private set; }
        internal bool AutoIncrement { get; private set; } = true;
        internal Func<T, string> Key { get; private set; }
        internal Func<T, string> Index { get; private set; }
        internal Func<T, DocumentMetadata, T> Metadata { get; private set; } = (document, metadata) => document;

        public DocumentConfiguration<T> WithName(string name)
        {
            Name = name;
            return this;
        }

        public DocumentConfiguration<T> WithId(Expression<Func<T, int>> id, bool autoIncrement = true)
        {
            Id = id.Compile();
            AutoIncrement = autoIncrement;
            return this;
        }

        /// <summary>The first key given is the stored key.</summary>
        public DocumentConfiguration<T> WithKey<TKey>(Expression<Func<T, TKey>> key, Func<TKey, string> transform = null)
        {
            var getter = key.Compile();
            Key = Key ?? (document => transform != null ? transform(getter(document)) : Convert.ToString(getter(document), System.Globalization.CultureInfo.InvariantCulture));
            return this;
        }

        public DocumentConfiguration<T> WithIndex<TIndex>(Expression<Func<T, TIndex>> index)
        {
            var getter = index.Compile();
            Index = document => Convert.ToString(getter(document), System.Globalization.CultureInfo.InvariantCulture);
            return this;
        }

        public DocumentConfiguration<T> WithDocumentMetadata(Func<T, DocumentMetadata, T> metadata)
        {
            Metadata = metadata;
            return this;
        }
    }

    public class DocumentQuery
    {
        public static DocumentQuery All => new DocumentQuery(null);

        public string Key { get; }

        private DocumentQuery(string key)
        {
            Key = key;
        }

        /// <summary>Only the documents with this key.</summary>
        public DocumentQuery With(string key) => new DocumentQuery(key);
    }

    /// <summary>Stores documents as JSON; each call runs in its own transaction.</summary>
    public abstract class DocumentDatabase
    {
        protected readonly Dictionary<Type, object> Configurations = new Dictionary<Type, object>();

        public void Configure<T>(DocumentConfiguration<T> configuration) => Configurations[typeof(T)] = configuration;

        public abstract Task<T> CreateAsync<T>(T document, CancellationToken cancellationToken);

        public abstract Task<T> UpdateAsync<T>(T document, CancellationToken cancellationToken);
    }

    public class SqlDocumentDatabase : DocumentDatabase
    {
        private const string SequenceName = "Document";
        private readonly SqliteDatabaseProvider provider;
        private readonly SqliteSequence sequence;

        public SqlDocumentDatabase(SqliteDatabaseProvider provider, SqliteSequence sequence)
        {
            this.provider = provider;
            this.sequence = sequence;
        }

        public override Task<T> CreateAsync<T>(T document, CancellationToken cancellationToken) =>
            InTransactionAsync(transaction => CreateAsync(transaction, document, cancellationToken), cancellationToken);

        public override Task<T> UpdateAsync<T>(T document, CancellationToken cancellationToken) =>
            InTransactionAsync(transaction => UpdateAsync(transaction, document, cancellationToken), cancellationToken);

        public async Task<T> CreateAsync<T>(IDatabaseTransaction transaction, T document, CancellationToken cancellationToken)
        {
            var configuration = GetConfiguration<T>();
            var sqlTransaction = (SqliteDatabaseTransaction)transaction;
            var id = configuration.Id == null || configuration.AutoIncrement
                ? await sequence.NextAsync(sqlTransaction, SequenceName, cancellationToken).ConfigureAwait(false)
                : configuration.Id(document);
            var metadata = NewMetadata(id);
            document = configuration.Metadata(document, metadata);
            await transaction.ExecuteCommandAsync(
                "INSERT INTO Document (Id, Type, Key, IndexValue, Timestamp, UpdatedUtcTime, Content) VALUES (@Id, @Type, @Key, @IndexValue, @Timestamp, @UpdatedUtcTime, @Content)",
                Parameters(configuration, document, metadata),
                cancellationToken).ConfigureAwait(false);
            return document;
        }

        public async Task<T> UpdateAsync<T>(IDatabaseTransaction transaction, T document, CancellationToken cancellationToken)
        {
            var configuration = GetConfiguration<T>();
            var id = configuration.Id(document);
            var metadata = NewMetadata(id);
            document = configuration.Metadata(document, metadata);
            var changed = await transaction.ExecuteCommandAsync(
                "UPDATE Document SET Key = @Key, IndexValue = @IndexValue, Timestamp = @Timestamp, UpdatedUtcTime = @UpdatedUtcTime, Content = @Content WHERE Id = @Id AND Type = @Type",
                Parameters(configuration, document, metadata),
                cancellationToken).ConfigureAwait(false);
            if (changed == 0)
                throw new InvalidOperationException($"Document {configuration.Name} {id} does not exist.");
            return document;
        }

        public async Task<IEnumerable<T>> GetAsync<T>(IDatabaseTransaction transaction, DocumentQuery query, CancellationToken cancellationToken)
        {
            var configuration = GetConfiguration<T>();
            var parameters = new List<DbQueryParameter> { DbQueryParameter.Create("Type", configuration.Name) };
            var sql = "SELECT Content FROM Document WHERE Type = @Type";
            if (query.Key != null)
            {
                sql += " AND Key = @Key";
                parameters.Add(DbQueryParameter.Create("Key", query.Key));
            }
            var documents = new List<T>();
            using (var command = ((SqliteDatabaseTransaction)transaction).CreateCommand(sql, parameters))
            using (var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                    documents.Add(JsonConvert.DeserializeObject<T>(reader.GetString(0)));
            return documents;
        }

        private async Task<T> InTransactionAsync<T>(Func<IDatabaseTransaction, Task<T>> action, CancellationToken cancellationToken)
        {
            using (var transaction = await provider.Create().BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                var result = await action(transaction).ConfigureAwait(false);
                transaction.Commit();
                return result;
            }
        }

        private DocumentConfiguration<T> GetConfiguration<T>() =>
            Configurations.TryGetValue(typeof(T), out var configuration)
                ? (DocumentConfiguration<T>)configuration
                : throw new InvalidOperationException($"Document type {typeof(T).Name} is not configured.");

        private static DocumentMetadata NewMetadata(int id) =>
            new DocumentMetadata { Id = id, Timestamp = Guid.NewGuid().ToString("N"), UpdatedUtcTime = DateTime.UtcNow };

        private static DbQueryParameter[] Parameters<T>(DocumentConfiguration<T> configuration, T document, DocumentMetadata metadata) => new[]
        {
            DbQueryParameter.Create("Id", metadata.Id),
            DbQueryParameter.Create("Type", configuration.Name),
            DbQueryParameter.Create("Key", configuration.Key?.Invoke(document)),
            DbQueryParameter.Create("IndexValue", configuration.Index?.Invoke(document)),
            DbQueryParameter.Create("Timestamp", metadata.Timestamp),
            DbQueryParameter.Create("UpdatedUtcTime", metadata.UpdatedUtcTime.ToString("o")),
            DbQueryParameter.Create("Content", JsonConvert.SerializeObject(document))
        };
    }
}

namespace Shared.Storage.Databases
{
    /// <summary>Names a measured piece of database work; measures nothing here.</summary>
    public sealed class TimeTrackingProfiler : IDisposable
    {
        public static TimeTrackingProfiler Create(string name) => new TimeTrackingProfiler();

        public void Dispose()
        {
        }
    }
}

namespace Shared.Storage.DocumentDb
{
    /// <summary>The environment (device) a database belongs to.</summary>
    public class EnvironmentDocument
    {
        public string Id { get; set; }
    }
}

namespace Shared.Storage.AppSettings
{
    public interface ISettingsDatabase
    {
        Task<DynamicSettings> SaveAsync(DynamicSettings settings, CancellationToken cancellationToken);
    }

    /// <summary>The dynamic settings as one document.</summary>
    public class SettingsDatabase : ISettingsDatabase
    {
        private readonly DocumentDatabase db;

        public SettingsDatabase(DocumentDatabase db)
        {
            this.db = db;
            db.Configure(DocumentConfiguration.Create<DynamicSettings>());
        }

        public Task<DynamicSettings> SaveAsync(DynamicSettings settings, CancellationToken cancellationToken) => db.CreateAsync(settings, cancellationToken);
    }
}

namespace Shared.Storage.Timesheets
{
    public interface ITimesheetDatabase
    {
        Task<T> SaveAsync<T>(T timesheet, CancellationToken cancellationToken);
    }

    /// <summary>Each timesheet as a document.</summary>
    public class TimesheetDatabase : ITimesheetDatabase
    {
        private readonly DocumentDatabase db;

        public TimesheetDatabase(DocumentDatabase db)
        {
            this.db = db;
        }

        public Task<T> SaveAsync<T>(T timesheet, CancellationToken cancellationToken)
        {
            db.Configure(DocumentConfiguration.Create<T>().WithName("Timesheet"));
            return db.CreateAsync(timesheet, cancellationToken);
        }
    }
}

namespace Shared.Storage.QuickBooksSettings
{
    /// <summary>The accounting-export field mappings.</summary>
    public class QuickBooksSettings
    {
        public string JobItem { get; set; }
        public string JobText { get; set; }
        public string EmployeeItem { get; set; }
        public string EmployeeText { get; set; }
        public string ServiceItemItem { get; set; }
        public string ServiceItemText { get; set; }
        public bool IsItemUnderJob { get; set; }
        public string PayrollItemItem { get; set; }
        public string PayrollItemText { get; set; }
        public string NotesItem { get; set; }
        public string NotesText { get; set; }
        public string BillableItem { get; set; }
        public int Billable { get; set; }
    }

    public interface IQuickBooksSettingsDatabase
    {
        Task<QuickBooksSettings> SaveAsync(QuickBooksSettings settings, CancellationToken cancellationToken);
    }

    public class QuickBooksSettingsDatabase : IQuickBooksSettingsDatabase
    {
        private readonly DocumentDatabase db;

        public QuickBooksSettingsDatabase(DocumentDatabase db)
        {
            this.db = db;
            db.Configure(DocumentConfiguration.Create<QuickBooksSettings>());
        }

        public Task<QuickBooksSettings> SaveAsync(QuickBooksSettings settings, CancellationToken cancellationToken) => db.CreateAsync(settings, cancellationToken);
    }
}

namespace Shared.Storage.Databases.Sql.Timelines
{
    /// <summary>A change log with the id of the document that stores it.</summary>
    public class SqlChangeLog
    {
        public Shared.Storage.Timelines.ChangeLogs.ChangeLog ChangeLog { get; }
        public int Id { get; }

        public SqlChangeLog(Shared.Storage.Timelines.ChangeLogs.ChangeLog changeLog, int id)
        {
            ChangeLog = changeLog;
            Id = id;
        }
    }
}

namespace Shared.Storage.Databases.Sql.Timelines.Dto
{
    /// <summary>The stored form of a change log, keyed by the change log's key.</summary>
    public class ChangeLogDto
    {
        public int Id { get; set; }
        public string Key { get; set; }
        public Shared.Storage.Timelines.ChangeLogs.ChangeLog ChangeLog { get; set; }
    }

    public static class ChangeLogDtoExtensions
    {
        public static ChangeLogDto ToDto(this SqlChangeLog changeLog) =>
            new ChangeLogDto { Id = changeLog.Id, Key = changeLog.ChangeLog.Key, ChangeLog = changeLog.ChangeLog };

        /// <summary>Null for no document.</summary>
        public static SqlChangeLog ToSqlChangeLog(this ChangeLogDto dto) =>
            dto == null ? null : new SqlChangeLog(dto.ChangeLog, dto.Id);
    }
}
