using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Export;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timelines
{
    /// <summary>Maps timeline rows eagerly: the result outlives the connection.</summary>
    public static class SourceTimelineMapper
    {
        public static IEnumerable<SourceTimeline> GetTimelines(IEnumerable<object[]> rows, CancellationToken cancellationToken) =>
            rows.Select(row =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                return new SourceTimeline((int)row[0], (string)row[1], (string)row[2], (int)row[3], (string)row[4],
                    (string)row[5], (string)row[6], (int)row[7], (string)row[8]);
            }).ToArray();

        public static IEnumerable<SourceTimeline> GetTimelines(ISourceTimelineAndFolderReader reader, string file, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return reader.ReadTimelines(file);
        }
    }
}
