/*
 * Reads application settings, sync documents, server and timeline rows from a SQL Server Compact
 * source database so they can be migrated. Every public method opens its own connection through
 * OpenConnection, checks for cancellation again, runs one fixed query and maps the result by
 * column position into a Source object. The settings getters read one JSON value from
 * ApplicationSetting by key and deserialize it with the shared JsonSettingsProvider settings,
 * returning null when no value comes back. The collection getters are iterator methods, so their
 * connection and logger scope are opened only when enumeration begins and are released when
 * enumeration finishes or the enumerator is disposed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Finkit.ManicTime.Shared.Database;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using ManicTime.Client.Win.Migrator.ExceptionHandling;
using Newtonsoft.Json;
using System.Data.SqlServerCe;
using System.Text;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Reads the stored last active Pomodoro tag setting; callers must handle a null result,
        /// which means the query returned no value for that key.
        /// </summary>
        public SourceLastPomodoroTag GetLastPomodoroTag(CancellationToken cancellationToken)
        {
            using (var l = Logger.BeginApiCall())
            {
                using (SqlCeConnection connection = this.OpenConnection(cancellationToken))
                {
                    // Checked again after opening, because opening the connection can wait and
                    // cancellation may arrive in between.
                    cancellationToken.ThrowIfCancellationRequested();

                    string queryString =
                        @"SELECT Value FROM [dbo].[ApplicationSetting] WHERE [Key] = N'Options.Common.LastActivePomodoroTag'";

                    string value = connection.ExecuteScalar<string>(queryString);
                    if (value == null)
                        return null;

                    // Deserialization uses the same shared settings as the other setting readers,
                    // so the JSON must match the shape SourceLastPomodoroTag expects or
                    // JsonConvert throws.
                    return JsonConvert.DeserializeObject<SourceLastPomodoroTag>(value, JsonSettingsProvider.GetSettings());
                }
            }
        }

        /// <summary>
        /// Same pattern as GetLastPomodoroTag, but for the recent searches list of the find
        /// activities options.
        /// </summary>
        public SourceRecentSearches GetRecentSearches(CancellationToken cancellationToken)
        {
            using (var l = Logger.BeginApiCall())
            {
                using (SqlCeConnection connection = this.OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    string queryString =
                        @"SELECT Value FROM [dbo].[ApplicationSetting] WHERE [Key] = N'Options.FindActivities.RecentSearches'";

                    string value = connection.ExecuteScalar<string>(queryString);
                    if (value == null)
                        return null;

                    return JsonConvert.DeserializeObject<SourceRecentSearches>(value, JsonSettingsProvider.GetSettings());
                }
            }
        }

        /// <summary>
        /// Same pattern as the other setting readers, reading the QuickBooks export options; a null
        /// result means no value was returned for the key.
        /// </summary>
        public SourceQuickBooksExportSettings GetQuickBooksExportSettings(CancellationToken cancellationToken)
        {
            using (var l = Logger.BeginApiCall())
            {
                using (SqlCeConnection connection = this.OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    string queryString =
                        @"SELECT Value FROM [dbo].[ApplicationSetting] WHERE [Key] = N'QuickBooksExport.Options'";

                    string value = connection.ExecuteScalar<string>(queryString);
                    if (value == null)
                        return null;

                    return JsonConvert.DeserializeObject<SourceQuickBooksExportSettings>(value, JsonSettingsProvider.GetSettings());
                }
            }
        }

        /// <summary>
        /// Because this is an iterator, nothing runs until the caller enumerates; the connection
        /// then stays open across all yielded rows, so consumers should finish or dispose the
        /// enumeration promptly.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceDocument> GetTagSourceInstanceDocuments(CancellationToken cancellationToken)
        {
            using (var l = Logger.BeginApiCall())
            {
                using (SqlCeConnection connection = this.OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    string action = @"
SELECT [Uid], [LastRefreshTime], [RetrievedLogEntriesCount], [RetrievedTimeline], [LogEntriesCountAtLastLoad], [LastException]
FROM [dbo].[TagSourceInstanceDocument]
";

                    // Indexes used below follow the SELECT column order exactly, so adding or
                    // reordering a column requires updating every item[n] mapping.
                    var results = connection.ReadRows(action);

                    foreach (var item in results)
                    {
                        yield return new SourceTagSourceInstanceDocument
                        {
                            Uid = (int)item[0],
                            LastRefreshTime = (DateTime?)item[1],
                            RetrievedLogEntriesCount = (int?)item[2],
                            RetrievedTimeline = (bool?)item[3],
                            LogEntriesCountAtLastLoad = (int?)item[4],
                            LastException = item[5] != null ? (string)item[5] : null
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors GetTagSourceInstanceDocuments column for column, but reads the _Cache table and
        /// produces the cache document type.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceCacheDocument> GetTagSourceInstanceCacheDocuments(CancellationToken cancellationToken)
        {
            using (var l = Logger.BeginApiCall())
            {
                using (SqlCeConnection connection = this.OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    string action = @"
SELECT [Uid], [LastRefreshTime], [RetrievedLogEntriesCount], [RetrievedTimeline], [LogEntriesCountAtLastLoad], [LastException]
FROM [dbo].[TagSourceInstanceDocument_Cache]
";

                    var results = connection.ReadRows(action);

                    foreach (var item in results)
                    {
                        yield return new SourceTagSourceInstanceCacheDocument
                        {
                            Uid = (int)item[0],
                            LastRefreshTime = (DateTime?)item[1],
                            RetrievedLogEntriesCount = (int?)item[2],
                            RetrievedTimeline = (bool?)item[3],
                            LogEntriesCountAtLastLoad = (int?)item[4],
                            LastException = item[5] != null ? (string)item[5] : null
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Reads every configured server row; positions 0 to 10 match the eleven selected columns.
        /// </summary>
        public IEnumerable<SourceServer> GetServers(CancellationToken cancellationToken)
        {
            using (var l = Logger.BeginApiCall())
            {
                using (SqlCeConnection connection = this.OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    string action = @"SELECT [Uid], [CreatedAt], [User], [ConfigurationUrl], [ConfigurationToken], [ConfigurationCertificateWarnings], [Type], [MaxCompletedUploadTime], [Timeline], [LastSynchronized], [HasUnsynchronizedActivities] FROM [dbo].[Server]";

                    var results = connection.ReadRows(action);

                    foreach (var item in results)
                    {
                        // Uid, CreatedAt, User and Type are cast directly, so those columns must
                        // hold values; every other column is null-checked first and left null when
                        // empty.
                        yield return new SourceServer
                        {
                            Uid = (int)item[0],
                            CreatedAt = (DateTime)item[1],
                            User = (int)item[2],
                            ConfigurationUrl = item[3] != null ? (string)item[3] : null,
                            ConfigurationToken = item[4] != null ? Encoding.Default.GetString((byte[])item[4]) : null,
                            ConfigurationCertificateWarnings = item[5] != null ? (int?)item[5] : null,
                            Type = (int)item[6],
                            MaxCompletedUploadTime = item[7] != null ? (DateTime?)item[7] : null,
                            Timeline = item[8] != null ? (int?)item[8] : null,
                            LastSynchronized = item[9] != null ? (DateTime?)item[9] : null,
                            HasUnsynchronizedActivities = item[10] != null ? (bool?)item[10] : null
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Reads the raw server documents, keeping the connected server id optional.
        /// </summary>
        public IEnumerable<SourceServerDocument> GetServerDocuments(CancellationToken cancellationToken)
        {
            using (var l = Logger.BeginApiCall())
            {
                using (SqlCeConnection connection = this.OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    string action = @"SELECT [Uid], [ServerConnectedId], [Data] FROM [dbo].[Server_]";

                    var results = connection.ReadRows(action);

                    foreach (var item in results)
                    {
                        yield return new SourceServerDocument
                        {
                            Uid = (int)item[0],
                            ServerConnectedId = item[1] != null ? (int?)item[1] : null,
                            Data = item[2] != null ? Encoding.Default.GetString((byte[])item[2]) : null
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Reads timeline share rows linking a server to a timeline, with their settings and binary
        /// data.
        /// </summary>
        public IEnumerable<SourceTimelineShare> GetTimelineShares(CancellationToken cancellationToken)
        {
            using (var l = Logger.BeginApiCall())
            {
                using (SqlCeConnection connection = this.OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    string action = @"SELECT [Uid], [Server], [TimelineId], [Unique], [Settings], [Data] FROM [dbo].[TimelineShare]";

                    var results = connection.ReadRows(action);

                    foreach (var item in results)
                    {
                        yield return new SourceTimelineShare
                        {
                            Uid = (int)item[0],
                            Server = item[1] != null ? (int?)item[1] : null,
                            TimelineId = item[2] != null ? (int)item[2] : 0,
                            Unique = item[3] != null ? (string)item[3] : null,
                            Settings = item[4] != null ? (string)item[4] : null,
                            Data = item[5] != null ? Encoding.Default.GetString((byte[])item[5]) : null
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Reads the timeline table; only Uid and CreatedAt are required, every other column may be
        /// empty and maps to null.
        /// </summary>
        public IEnumerable<SourceTimeline> GetTimelineRecords(CancellationToken cancellationToken)
        {
            using (var l = Logger.BeginApiCall())
            {
                using (SqlCeConnection connection = this.OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    string action = @"SELECT [Uid], [CreatedAt], [CreatedBy], [UpdatedAt], [UpdatedBy], [DesignId], [Type], [ConnectedCookie] FROM [dbo].[Timeline]";

                    var results = connection.ReadRows(action);

                    foreach (var item in results)
                    {
                        yield return new SourceTimeline
                        {
                            Uid = (int)item[0],
                            CreatedAt = (DateTime)item[1],
                            CreatedBy = item[2] != null ? (int?)item[2] : null,
                            UpdatedAt = item[3] != null ? (DateTime?)item[3] : null,
                            UpdatedBy = item[4] != null ? (int?)item[4] : null,
                            DesignId = item[5] != null ? (int?)item[5] : null,
                            Type = item[6] != null ? (int?)item[6] : null,
                            ConnectedCookie = item[7] != null ? (int?)item[7] : null
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Reads stored FreshBooks daily per project documents as they are, leaving the Document
        /// text for later parsing.
        /// </summary>
        public IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> GetFreshBooksDailyTimeEntryPerProjectDocuments(CancellationToken cancellationToken)
        {
            using (var l = Logger.BeginApiCall())
            {
                using (SqlCeConnection connection = this.OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    string action = @"SELECT [Uid], [Created], [Document] FROM [dbo].[FreshBooksDailyTimeEntryPerProjectDocument]";

                    var results = connection.ReadRows(action);

                    foreach (var item in results)
                    {
                        yield return new SourceFreshBooksDailyTimeEntryPerProjectDocument
                        {
                            Uid = (int)item[0],
                            Created = (DateTime)item[1],
                            Document = (string)item[2]
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Returns the current value of a named sequence so the migration can carry counters
        /// forward; the result is nullable, and the name is included in the logging scope.
        /// </summary>
        public int? GetSequenceValue(string sequenceName, CancellationToken cancellationToken)
        {
            using (var l = Logger.BeginApiCall($"Sequence='{sequenceName}'"))
            {
                using (var connection = this.OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // The name is passed as the @Name parameter rather than concatenated into the
                    // SQL text.
                    string action = @"SELECT [Value] FROM [dbo].[Sequence] WHERE Name=@Name";

                    return connection.ExecuteScalar<int?>(action,
                        new KeyValuePair<string, object>("@Name", sequenceName));
                }
            }
        }

        /// <summary>
        /// Creates and opens a connection for the caller, who owns it and must dispose it; every
        /// public reader wraps the result in a using block.
        /// </summary>
        private SqlCeConnection OpenConnection(CancellationToken cancellationToken)
        {
            using (var l = Logger.BeginApiCall())
            {
                // Checked before creating the connection so a cancelled migration does not start a
                // new open.
                cancellationToken.ThrowIfCancellationRequested();

                var connection = new SqlCeConnection(connectionString);
                // If opening fails the half-created connection is disposed before the exception is
                // rethrown with throw, which keeps the original stack trace.
                try
                {
                    connection.OpenAndWait();
                }
                catch
                {
                    connection.Dispose();
                    throw;
                }
                // Connection is overwritten on each call and so holds only the most recently
                // opened connection; since callers dispose their connection when done, this
                // reference points to a disposed object once that caller finishes.
                Connection = connection;

                return connection;
            }
        }
    }
}
