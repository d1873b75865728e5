/*
 * Pairs a recent search's text with its timeline's integer id.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch
{
    public class SourceRecentSearch
    {
        public string SearchText { get; set; }
        public int TimelineId { get; set; }
    }
}
