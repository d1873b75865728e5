/*
 * Reads server-sync data from the source database during migration: the registered servers, their
 * sync documents and the timeline shares. Each method is an iterator, so nothing runs until
 * enumeration starts. Each one then opens a CommandFactory scope, checks cancellation once, opens
 * its own connection and yields one object per row. The connection and scope stay open until
 * enumeration ends or the enumerator is disposed.
 */
#region Using Directives

using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using Finkit.ManicTime.Common.Extensions;
using global::ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using Newtonsoft.Json;
using Shared.Storage.Sqlite;

#endregion

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        #region GetSourceServers

        public IEnumerable<SourceServer> GetSourceServers(CancellationToken cancellationToken)
        {
            using (CommandFactory.BeginScope(nameof(GetSourceServers), null))
            {
                // Cancellation is checked only here, before the connection opens; a long read is
                // not interrupted between rows.
                cancellationToken.ThrowIfCancellationRequested();
                using (var db = this.OpenConnection(cancellationToken))
                {
                    // The row indices below depend on this column order, so change the select list
                    // and the mapping together.
                    var sql = "select Guid, Username, Password, UserGuid, ApiLevel, ApproveServerTags from ServerSync";
                    foreach (var row in db.ExecuteReader(sql))
                    {
                        // Guid and ApprovedServerTags are read with As, while the credential and
                        // user columns fall back to null when empty.
                        yield return new SourceServer
                        {
                            Guid = row[0].As<string>(),
                            Username = row[1].AsOrDefault<string>(null),
                            Password = row[2].AsOrDefault<string>(null),
                            UserGuid = row[3].AsOrDefault<string>(null),
                            ApiLevel = row[4].AsText(),
                            ApproveServerTags = (ApproveServerTagsType)row[5].As<int>()
                        };
                    }
                }
            }
        }

        #endregion

        #region GetSourceServerDocuments

        public IEnumerable<SourceServerDocument> GetSourceServerDocuments(CancellationToken cancellationToken)
        {
            using (CommandFactory.BeginScope(nameof(GetSourceServerDocuments), null))
            {
                cancellationToken.ThrowIfCancellationRequested();
                using (var db = this.OpenConnection(cancellationToken))
                {
                    var sql = "select Data, Status from ServerSyncDocument";
                    foreach (var row in db.ExecuteReader(sql))
                    {
                        // The Data column holds the whole document as JSON, deserialized with the
                        // shared settings so it matches how it was written.
                        var document = JsonConvert.DeserializeObject<SourceServerDocument>(row[0].AsText(), JsonSettingsProvider.GetSettings());
                        // The Status column is assigned after deserialization, so it replaces any
                        // ShouldRead value carried in the JSON.
                        document.ShouldRead = row[1].As<bool>();
                        yield return document;
                    }
                }
            }
        }

        #endregion

        #region GetSourceTimelineShares

        public IEnumerable<SourceTimelineShare> GetSourceTimelineShares(CancellationToken cancellationToken)
        {
            using (CommandFactory.BeginScope(nameof(GetSourceTimelineShares), null))
            {
                cancellationToken.ThrowIfCancellationRequested();
                using (var db = this.OpenConnection(cancellationToken))
                {
                    var sql = "select ServerSyncGuid, DocumentGuid, Id, Username, Password from TimelineShare";
                    foreach (var row in db.ExecuteReader(sql))
                    {
                        // The Username and Password columns map to the User and Pass properties;
                        // both may be null.
                        yield return new SourceTimelineShare
                        {
                            ServerSyncGuid = row[0].As<string>(),
                            DocumentGuid = row[1].As<string>(),
                            Id = row[2].As<int>(),
                            User = row[3].AsOrDefault<string>(null),
                            Pass = row[4].AsOrDefault<string>(null)
                        };
                    }
                }
            }
        }

        #endregion
    }
}
