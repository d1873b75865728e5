namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// Document containing data about the tag source instance
    /// </summary>
    public class SourceTagSourceInstanceDocument
    {
        /// <summary>
        /// Gets or sets the id of the service provider
        /// </summary>
        public string ServiceProviderId { get; set; }
        /// <summary>
        /// Gets or sets the name of tag source
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the starting tags that are displayed when the user focuses on the text box
        /// </summary>
        public string[] StartingTags { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the tag source instance tags have been approved
        /// </summary>
        public bool IsApprovedTagSource { get; set; }
        /// <summary>
        /// Gets or sets the serialized settings
        /// </summary>
        public string SerializedSettings { get; set; }
        /// <summary>
        /// id of the document
        /// </summary>
        public int DocumentId { get; set; }

        // The document columns (SourceDatabaseReader.SettingsAndDocuments.cs).
        public int Uid { get; set; }
        public System.DateTime? LastRefreshTime { get; set; }
        public int? RetrievedLogEntriesCount { get; set; }
        public bool? RetrievedTimeline { get; set; }
        public int? LogEntriesCountAtLastLoad { get; set; }
        public string LastException { get; set; }
        public int Id { get => DocumentId; set => DocumentId = value; }
    }
}
