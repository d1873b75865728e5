namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// Cache document for the TagSourceInstanceDocument
    /// </summary>
    public class SourceTagSourceInstanceCacheDocument
    {
        /// <summary>
        /// Gets or sets cached tags
        /// </summary>
        public SourceTagSourceItem[] Tags { get; set; }
        /// <summary>
        /// Gets or sets the timestamp of the time the tags were retrieved, converted to UTC string
        /// </summary>
        public string Timestamp { get; set; }
        /// <summary>
        /// Gets or sets the id of the document
        /// </summary>
        public int TagSourceInstanceId { get; set; }

        // The document columns (SourceDatabaseReader.SettingsAndDocuments.cs).
        public int Uid { get; set; }
        public System.DateTime? LastRefreshTime { get; set; }
        public int? RetrievedLogEntriesCount { get; set; }
        public bool? RetrievedTimeline { get; set; }
        public int? LogEntriesCountAtLastLoad { get; set; }
        public string LastException { get; set; }
    }
}
