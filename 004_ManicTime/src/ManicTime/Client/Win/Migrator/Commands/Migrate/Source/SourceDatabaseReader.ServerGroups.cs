/*
 * Reads server group and server folder rows from the source database into SourceGroup and
 * SourceFolder objects. Each method is an iterator, so no connection is opened and no query runs
 * until the caller starts enumerating. The connection and transaction scopes stay open until
 * enumeration finishes or the enumerator is disposed. The subset methods build an IN list from the
 * caller's values, run one query, and yield one object per returned row, checking the cancellation
 * token before opening and again before each row.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using ManicTime.Settings;
using Shared.Logging;
using Shared.Storage;
using Shared.Storage.Databases;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Returns every ServerGroup row; the token is only handed to OpenConnection, so
        /// cancellation is not checked between rows here.
        /// </summary>
        public IEnumerable<SourceGroup> GetAllGroups(CancellationToken cancellationToken)
        {
            // The value returned by OpenConnection is disposed at the end, while the query itself
            // runs through Database.Connection inside a transaction begun on that connection.
            using (OpenConnection(cancellationToken))
            using (var transaction = Database.Connection.BeginTransaction())
            {
                var rows = Database.Connection.ExecuteQuery("" +
                    "select " +
                    "Id, " +
                    "DisplayName, " +
                    "ServerId, " +
                    "ServerDisplayName, " +
                    "ServerTokenCreated, " +
                    "ServerTokenValue, " +
                    "LastSynchronizationTimestamp, " +
                    "LastSynchronizationUtcTimestamp, " +
                    "InitialSynchronizationDone, " +
                    "WhereToSaveActivities " +
                    "from ServerGroup",
                    new KeyValuePair<string, object>[] {});

                // Row indexes follow the column order of the select, so adding or reordering a
                // column means shifting these indexes too; index 4 becomes a nullable timestamp,
                // while both synchronization timestamps at 6 and 7 are kept as strings.
                foreach (var row in rows)
                    yield return new SourceGroup(
                        row[0].ParseInt(),
                        row[1].AsStringOrNull(),
                        row[2].ParseInt(),
                        row[3].AsStringOrNull(),
                        row[4].ParseTimestampOrNull(),
                        row[5].AsStringOrNull(),
                        row[6].AsStringOrNull(),
                        row[7].AsStringOrNull(),
                        row[8].ParseBool(),
                        row[9].AsStringOrNull());
            }
        }

        public IEnumerable<SourceGroup> GetSubsetGroups(int[] groupIds, CancellationToken cancellationToken)
        {
            // Because this method is an iterator, this check runs on the first MoveNext, not at
            // the moment the method is called.
            cancellationToken.ThrowIfCancellationRequested();
            // The scope is begun before the connection is opened and, by using-statement order, is
            // disposed after the connection.
            using (DbTransactions.Begin("ServerGroup", null))
            using (var connection = OpenConnection(cancellationToken))
            {
                // The integer ids are written straight into the SQL text; for example, groupIds
                // {3, 7} gives "where Id in (3, 7)".
                var sqlIds = string.Join(", ", groupIds);
                var rows = connection.ExecuteQuery("" +
                    "select " +
                    "Id, " +
                    "DisplayName, " +
                    "ServerId, " +
                    "ServerDisplayName, " +
                    "ServerTokenCreated, " +
                    "ServerTokenValue, " +
                    "LastSynchronizationTimestamp, " +
                    "LastSynchronizationUtcTimestamp, " +
                    "InitialSynchronizationDone, " +
                    "WhereToSaveActivities " +
                    $"from ServerGroup where Id in ({sqlIds})",
                    new KeyValuePair<string, object>[] { });

                foreach (var row in rows)
                {
                    // Checked before each row is built, so a cancelled enumeration stops between
                    // rows, and the using blocks then dispose the connection and the scope.
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceGroup(
                        row[0].ParseInt(),
                        row[1].AsStringOrNull(),
                        row[2].ParseInt(),
                        row[3].AsStringOrNull(),
                        row[4].ParseTimestampOrNull(),
                        row[5].AsStringOrNull(),
                        row[6].AsStringOrNull(),
                        row[7].AsStringOrNull(),
                        row[8].ParseBool(),
                        row[9].AsStringOrNull());
                }
            }
        }

        /// <summary>
        /// Works like GetSubsetGroups but matches on DisplayName; a name with no matching row
        /// simply adds nothing to the result.
        /// </summary>
        public IEnumerable<SourceGroup> GetSubsetGroupsByName(string[] groupNames, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (DbTransactions.Begin("ServerGroup", null))
            using (var connection = OpenConnection(cancellationToken))
            {
                // Each name goes through SqlCeString.AsLiteral before joining, so the IN list is
                // made of those literals rather than the raw names.
                var names = string.Join(", ", groupNames.Select(name => SqlCeString.AsLiteral(name)));
                var rows = connection.ExecuteQuery("" +
                    "select " +
                    "Id, " +
                    "DisplayName, " +
                    "ServerId, " +
                    "ServerDisplayName, " +
                    "ServerTokenCreated, " +
                    "ServerTokenValue, " +
                    "LastSynchronizationTimestamp, " +
                    "LastSynchronizationUtcTimestamp, " +
                    "InitialSynchronizationDone, " +
                    "WhereToSaveActivities " +
                    $"from ServerGroup where DisplayName in ({names})",
                    new KeyValuePair<string, object>[] { });

                foreach (var row in rows)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceGroup(
                        row[0].ParseInt(),
                        row[1].AsStringOrNull(),
                        row[2].ParseInt(),
                        row[3].AsStringOrNull(),
                        row[4].ParseTimestampOrNull(),
                        row[5].AsStringOrNull(),
                        row[6].AsStringOrNull(),
                        row[7].AsStringOrNull(),
                        row[8].ParseBool(),
                        row[9].AsStringOrNull());
                }
            }
        }

        /// <summary>
        /// Uses the same begin-scope, open-connection, per-row-cancellation pattern as the group
        /// subsets, but reads ServerFolder.
        /// </summary>
        public IEnumerable<SourceFolder> GetSubsetFolders(string[] folderIds, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (DbTransactions.Begin("ServerFolder", null))
            using (var connection = OpenConnection(cancellationToken))
            {
                // Folder ids are strings, so, like the group names, each one goes through
                // SqlCeString.AsLiteral instead of being joined as a number.
                var ids = string.Join(", ", folderIds.Select(id => SqlCeString.AsLiteral(id)));
                var rows = connection.ExecuteQuery("" +
                    $"select Id, DisplayName, GroupId, IdOnTheServer from ServerFolder where Id in ({ids})",
                    new KeyValuePair<string, object>[] { });

                foreach (var row in rows)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Id is read with ParseString while the display name and server id may come
                    // back null; GroupId is parsed as an integer, the same type as the group Id
                    // read above.
                    yield return new SourceFolder(
                        row[0].ParseString(),
                        row[1].AsStringOrNull(),
                        row[2].ParseInt(),
                        row[3].AsStringOrNull());
                }
            }
        }
    }
}
