/*
 * Reads migration source data from the old database as lazily enumerated sequences of servers, tag
 * sources, tag source cache documents and tag shortcuts. Each method opens its own connection,
 * runs one query from DatabaseQueries, and turns each row's first column from JSON into a document
 * object. For tag sources and their cache documents, the second column supplies an integer id that
 * is set on the object after deserialization. All four methods are iterators, so no query runs
 * until the caller starts enumerating.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Data;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Data.SqlServerCe;
using Shared.Storage.Sqlite;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// The connection and any transaction scope stay open across each yield and are disposed
        /// only when the caller finishes enumerating or disposes the enumerator.
        /// </summary>
        public IEnumerable<SourceServer> GetAllServers(CancellationToken cancellationToken)
        {
            using (DbTransactions.Begin("SourceDatabaseReader.GetAllServers", null))
            using (var connection = OpenConnection(cancellationToken))
            {
                using (var enumerator = connection.ExecuteQuery(DatabaseQueries.GetAllServers).GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        var values = enumerator.Current;
                        // Uses Json.NET's default settings, unlike the tag source readers, which
                        // pass JsonSettingsProvider.Settings.
                        var item = JsonConvert.DeserializeObject<SourceServerDocument>(values[0].ToString());

                        yield return new SourceServer(item);
                    }
                }
            }
        }

        public IEnumerable<SourceTagSourceInstanceDocument> GetAllTagSources(CancellationToken cancellationToken)
        {
            using (DbTransactions.Begin("SourceDatabaseReader.GetAllTagSources", null))
            {
                var query = DatabaseQueries.GetAllTagSources;
                // Because the method body is deferred, this check runs when enumeration begins,
                // not when the method is called.
                cancellationToken.ThrowIfCancellationRequested();
                using (var connection = OpenConnection(cancellationToken))
                {
                    foreach (var values in connection.ExecuteQuery(query))
                    {
                        var item = JsonConvert.DeserializeObject<SourceTagSourceInstanceDocument>(
                            Convert.ToString(values[0], null), JsonSettingsProvider.Settings);
                        // The id comes from the row's second column rather than the JSON, and
                        // replaces any Id the JSON set. Convert.ToInt32 accepts any convertible
                        // column type.
                        item.Id = Convert.ToInt32(values[1]);

                        yield return item;
                    }
                }
            }
        }

        public IEnumerable<SourceTagSourceInstanceCacheDocument> GetAllTagSourcesCacheDocuments(
            CancellationToken cancellationToken)
        {
            using (DbTransactions.Begin("SourceDatabaseReader.GetAllTagSourcesCacheDocuments", null))
            {
                var query = DatabaseQueries.GetAllTagSourcesCacheDocuments;
                cancellationToken.ThrowIfCancellationRequested();
                using (var connection = OpenConnection(cancellationToken))
                {
                    foreach (var values in connection.ExecuteQuery(query))
                    {
                        var item =
                            JsonConvert.DeserializeObject<SourceTagSourceInstanceCacheDocument>(
                                values[0].ToString(), JsonSettingsProvider.Settings);
                        // Links each cache document to its tag source instance by the id in the
                        // row's second column.
                        item.TagSourceInstanceId = Convert.ToInt32(values[1]);

                        yield return item;
                    }
                }
            }
        }

        public IEnumerable<SourceTagShortcut> GetAllTagShortcuts(CancellationToken cancellationToken)
        {
            // Unlike the other three readers, this one opens no DbTransactions scope around its
            // connection.
            using (var connection = OpenConnection(cancellationToken))
            {
                using (var enumerator = connection.ExecuteQuery(DatabaseQueries.GetAllTagShortcuts).GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        var values = enumerator.Current;
                        var item = JsonConvert.DeserializeObject<SourceTagShortcut>(values[0].ToString());

                        yield return item;
                    }
                }
            }
        }
    }
}
