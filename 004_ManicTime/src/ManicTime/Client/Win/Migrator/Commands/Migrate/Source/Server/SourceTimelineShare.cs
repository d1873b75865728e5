namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    /// <summary>
    /// Represents the connection of a timeline and a server
    /// This is used when computer shares timeline data with another computers
    /// </summary>
    public class SourceTimelineShare
    {
        /// <summary>
        /// Gets or sets the id of the timeline share, unique identifier used to identify the timeline share in the database
        /// </summary>
        public int TimelineShareId { get; set; }
        /// <summary>
        /// Gets or sets the Id of the server (rows in the server table) for the timeline share
        /// </summary>
        public int ServerId { get; set; }
        /// <summary>
        /// Gets or sets the Id of the timeline (row in the table for the timelines)
        /// </summary>
        public int TimelineId { get; set; }
        /// <summary>
        ///  Gets or sets the Id of the timeline on the server
        /// </summary>
        public string ServerTimelineId { get; set; }
        /// <summary>
        /// Gets or sets the key indicating when the timeline has been updated
        /// </summary>
        public string UpdateStateKey { get; set; }

        // The share columns (SourceDatabaseReader.SettingsAndDocuments.cs GetTimelineShares, .ServerSync.cs GetSourceTimelineShares).
        public int Uid { get => TimelineShareId; set => TimelineShareId = value; }
        public int? Server { get => ServerId; set => ServerId = value ?? 0; }
        public string Unique { get; set; }
        public string Settings { get; set; }
        public string Data { get; set; }
        public string ServerSyncGuid { get; set; }
        public string DocumentGuid { get; set; }
        public int Id { get => TimelineShareId; set => TimelineShareId = value; }
        public string User { get; set; }
        public string Pass { get; set; }
    }
}
