/*
 * Stores statistics groups in a document database. The constructor registers how a
 * StatisticsGroupDto maps to a stored document, and SaveAsync then chooses between creating and
 * updating by the group's id.
 */
using Shared.Storage.DocumentDb;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsDatabase
    {
        private readonly DocumentDatabase db;

        public StatisticsDatabase(DocumentDatabase documentDatabase)
        {
            db = documentDatabase;

            // The Name key is lower-cased with ToLowerInvariant, so "Work" and "work" produce the
            // same key value. The metadata callback converts the stored id to int and passes it,
            // with the timestamp and update time, to SetMetadata, which returns a new group
            // instance.
            db.Configure(DocumentConfiguration.Create<StatisticsGroupDto>()
                .WithId(p => p.StatisticsGroupId)
                .WithKey(p => p.Name, name => name.ToLowerInvariant())
                .WithKey(p => p.UpdatedUtcTime)
                .WithIndex(p => p.Timestamp)
                .WithDocumentMetadata((p, metadata) => p.SetMetadata(
                    Convert.ToInt32(metadata.Id),
                    metadata.Timestamp,
                    metadata.UpdatedUtcTime)));
        }

        public async Task<StatisticsGroupDto> SaveAsync(
            StatisticsGroupDto statisticsGroup, CancellationToken cancellationToken)
        {
            // An id of 0 marks a group that has not been stored yet. Any other id is sent as an
            // update of an existing document.
            if (statisticsGroup.StatisticsGroupId == 0)
                return await db.CreateAsync(statisticsGroup, cancellationToken).ConfigureAwait(false);
            else
                return await db.UpdateAsync(statisticsGroup, cancellationToken).ConfigureAwait(false);
        }
    }
}
