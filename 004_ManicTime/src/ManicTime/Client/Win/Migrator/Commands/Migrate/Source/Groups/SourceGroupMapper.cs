using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Export;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Groups
{
    /// <summary>Maps group rows eagerly: the result outlives the connection.</summary>
    public static class SourceGroupMapper
    {
        public static IEnumerable<SourceGroup> GetGroups(IEnumerable<object[]> rows, CancellationToken cancellationToken) =>
            rows.Select(row =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                return new SourceGroup((int)row[0], (string)row[1], (int)row[2], (byte[])row[3], (byte[])row[4], (int?)row[5],
                    (string)row[6], (string)row[7], (bool)row[8], (bool)row[9]);
            }).ToArray();

        public static IEnumerable<SourceGroup> GetGroups(ISourceTimelineAndFolderReader reader, string file, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return reader.ReadGroups(file);
        }
    }

    /// <summary>A group list row holds its group ids as a comma-separated list.</summary>
    public static class SourceGroupListMapper
    {
        public static SourceGroupList Map(object[] row) =>
            new SourceGroupList((int)row[0], (bool)row[1], (int?)row[2],
                ((string)row[3] ?? string.Empty).Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray());
    }
}
