using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch
{
    public interface IRecentSearchesDatabase
    {
        Task<T> SaveAsync<T>(T recentSearches, CancellationToken cancellationToken);
    }

    /// <summary>Writes the recent searches into the document store as one document.</summary>
    public class RecentSearchesDatabase : IRecentSearchesDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public RecentSearchesDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
        }

        public Task<T> SaveAsync<T>(T recentSearches, CancellationToken cancellationToken)
        {
            documentDatabase.Configure(DocumentConfiguration.Create<T>().WithName("RecentSearches"));
            return documentDatabase.CreateAsync(recentSearches, cancellationToken);
        }
    }
}
