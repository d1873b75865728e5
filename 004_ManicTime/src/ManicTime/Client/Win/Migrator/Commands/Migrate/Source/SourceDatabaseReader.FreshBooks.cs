/*
 * Reads each FreshBooks per-project daily time-entry document from the source database as a lazy
 * sequence. It opens a connection inside a command-factory scope and runs an embedded SQL query.
 * The first column of each row is deserialized as JSON. Because the method is an iterator, the
 * scope and connection stay open until enumeration ends or the enumerator is disposed.
 */
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> GetAllFreshBooksDailyTimeEntryPerProjectDocuments(CancellationToken cancellationToken)
        {
            // Iterator bodies are deferred, so this check runs on the first MoveNext, not when the
            // method is called.
            cancellationToken.ThrowIfCancellationRequested();
            using (CommandFactory.BeginScope("", null))
            using (var connection = OpenConnection(cancellationToken))
            {
                var query = "Commands.Migrate.Source.SelectQueries.FreshBooksDailyTimeEntryPerProjectDocument.sql";
                foreach (var item in SqlCommandFactory.ExecuteQuery(connection, query))
                {
                    var document = JsonConvert.DeserializeObject<SourceFreshBooksDailyTimeEntryPerProjectDocument>(
                        NullableValueConverter.GetValue(item[0], null),
                        JsonSettingsProvider.GetSettings()
                    );
                    // Id and Format come from their own columns and replace any values the JSON
                    // held.
                    document.Id = NullableValueConverter.GetValue(item[1], null);
                    document.Format = NullableValueConverter.GetValue(item[2], null);
                    yield return document;
                }
            }
        }
    }
}
