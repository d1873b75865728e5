namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Showtime
{
    /// <summary>The schema of the outgoing-events timeline that call timelines become.</summary>
    public static class HistoryEntityServices
    {
        public static class OutgoingEventsV1TimelineHistoryEntity
        {
            public const string SchemaName = "ManicTime/OutgoingEvents/v1";
        }
    }
}
