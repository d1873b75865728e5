/*
 * Wraps recent searches; Searches stays null until assigned, since nothing initializes it.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch
{
    using System.Collections.Generic;

    public class SourceRecentSearches
    {
        public IEnumerable<SourceRecentSearch> Searches { get; set; }
    }
}
