using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    public class SourceFreshBooksDailyTimeEntryPerProjectDocument
    {
        public int Uid { get; set; }
        public DateTime Created { get; set; }
        public string Document { get; set; }
        public string Id { get; set; }
        public string Format { get; set; }
    }
}
