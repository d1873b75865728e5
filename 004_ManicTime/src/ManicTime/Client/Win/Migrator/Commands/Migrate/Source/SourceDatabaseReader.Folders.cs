/*
 * Reads rows of the source database's Folder table and turns each into a SourceFolder built from
 * its Id, Name, Persistent and ConnectionString columns, filtered by one type, by a set of ids or
 * by a set of types. Each method is a lazy iterator, so its connection opens only when enumeration
 * starts and is disposed when enumeration finishes or the enumerator is disposed.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
    using Shared.Storage;
    using Shared.Storage.Query;

    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceFolder> GetFoldersWithType(CancellationToken cancellationToken, int type)
        {
            // Because the method is an iterator, this check runs on the first MoveNext rather than
            // at the call.
            cancellationToken.ThrowIfCancellationRequested();
            using (var connection = this.OpenConnection(cancellationToken))
            {
                foreach (var row in connection.Query(@"SELECT [Id], [Name], [Persistent], [ConnectionString], [Type], [Bitmap] FROM Folder WHERE [Type] = @Type",
                             new KeyValuePair<string, object>("Type", type)))
                {
                    // Checked for each row, so a long read can stop between yielded folders.
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceFolder(
                        ObjectConversion.To<int>(row[0]),
                        ObjectConversion.To<string>(row[1]),
                        ObjectConversion.To<int>(row[2]),
                        ObjectConversion.To<string>(row[3]));
                }
            }
        }

        public IEnumerable<SourceFolder> GetFolders(CancellationToken cancellationToken, int[] ids)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var index = 0;
            // Names the parameters p0, p1 and so on, and ToArray fixes those names once;
            // enumerating the lazy Select a second time would keep advancing index, so the SQL
            // text and the parameter list would carry different names.
            var parameters = ids.Select(x => new KeyValuePair<string, object>("p" + index++, x)).ToArray();
            // For ids {5, 9} this builds "@p0,@p1", so the query ends with IN (@p0,@p1).
            var paramString = string.Join(",", parameters.Select(x => "@" + x.Key));
            var sql = "SELECT [Id], [Name], [Persistent], [ConnectionString], [Type], [Bitmap] FROM Folder WHERE [Id] IN (" + paramString + ")";
            using (var connection = this.OpenConnection(cancellationToken))
            {
                foreach (var row in connection.Query(sql, parameters))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceFolder(
                        ObjectConversion.To<int>(row[0]),
                        ObjectConversion.To<string>(row[1]),
                        ObjectConversion.To<int>(row[2]),
                        ObjectConversion.To<string>(row[3]));
                }
            }
        }

        public IEnumerable<SourceFolder> GetFolders(CancellationToken cancellationToken, string[] types)
        {
            var index = 0;
            var parameters = types.Select(x => new KeyValuePair<string, object>("p" + index++, x)).ToArray();
            var paramString = string.Join(",", parameters.Select(x => "@" + x.Key));
            // An empty types array drops the filter, so every folder is returned.
            var whereClause = types.Length == 0
                ? string.Empty
                : $"WHERE [Type] IN ({paramString})";
            using (var connection = this.OpenConnection(cancellationToken))
            {
                // ORDER BY [Id] yields the folders in ascending Id order.
                foreach (var row in connection.Query(
                             $"SELECT [Id], [Name], [Persistent], [ConnectionString], [Type], [Bitmap] FROM Folder {whereClause} ORDER BY [Id]", parameters))
                {
                    yield return new SourceFolder(
                        ObjectConversion.To<int>(row[0]),
                        ObjectConversion.To<string>(row[1]),
                        ObjectConversion.To<int>(row[2]),
                        ObjectConversion.To<string>(row[3]));
                }
            }
        }
    }
}
