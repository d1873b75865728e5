namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    /// <summary>
    /// Server connection data stored for a timeline
    /// </summary>
    public class SourceServerDocument
    {
        /// <summary>
        /// Gets or sets a value indicating whether the connection to the server is paused
        /// </summary>
        public bool IsPaused { get; set; }
        /// <summary>
        /// Gets or sets the Id of the server
        /// </summary>
        public int ServerId { get; set; }

        // The server document columns (SourceDatabaseReader.SettingsAndDocuments.cs, .ServerSync.cs).
        public int Uid { get; set; }
        public int? ServerConnectedId { get; set; }
        public string Data { get; set; }
        public bool ShouldRead { get; set; }
    }
}
