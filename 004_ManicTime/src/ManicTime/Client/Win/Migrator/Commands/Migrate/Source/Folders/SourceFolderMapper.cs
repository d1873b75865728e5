using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Export;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Folders
{
    /// <summary>Maps folder rows eagerly: the result outlives the connection.</summary>
    public static class SourceFolderMapper
    {
        public static IEnumerable<SourceFolder> GetFolders(IEnumerable<object[]> rows, CancellationToken cancellationToken) =>
            rows.Select(row =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                return new SourceFolder((int)row[0], (string)row[1], (int)row[2], (string)row[3]);
            }).ToArray();

        public static IEnumerable<SourceFolder> GetFolders(ISourceTimelineAndFolderReader reader, string file, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return reader.ReadFolders(file);
        }
    }
}
