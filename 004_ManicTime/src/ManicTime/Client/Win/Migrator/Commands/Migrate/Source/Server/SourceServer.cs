namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    /// <summary>
    /// Connection to another ManicTime server
    /// </summary>
    public class SourceServer
    {
        /// <summary>
        /// Gets or sets the id for the server, uniquely identifying the server
        /// </summary>
        public int ServerId { get; set; }
        /// <summary>
        /// Gets or sets the url of the server
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// Gets or sets the username
        /// </summary>
        public string Username { get; set; }
        /// <summary>
        /// Gets or sets the password
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the tags from the server should be synced
        /// </summary>
        public bool SyncTagsFromServer { get; set; }
        /// <summary>
        /// Gets or sets the type of where server tags are approved
        /// </summary>
        public ApproveServerTagsType ApproveServerTagsType { get; set; }

        // The server record columns (SourceDatabaseReader.SettingsAndDocuments.cs GetServers).
        public int Uid { get; set; }
        public System.DateTime CreatedAt { get; set; }
        public int User { get; set; }
        public string ConfigurationUrl { get; set; }
        public string ConfigurationToken { get; set; }
        public int? ConfigurationCertificateWarnings { get; set; }
        public int Type { get; set; }
        public System.DateTime? MaxCompletedUploadTime { get; set; }
        public int? Timeline { get; set; }
        public System.DateTime? LastSynchronized { get; set; }
        public bool? HasUnsynchronizedActivities { get; set; }

        // The server sync columns (SourceDatabaseReader.ServerSync.cs GetSourceServers).
        public string Guid { get; set; }
        public string UserGuid { get; set; }
        public string ApiLevel { get; set; }
        public ApproveServerTagsType ApproveServerTags { get => ApproveServerTagsType; set => ApproveServerTagsType = value; }

        public SourceServer()
        {
        }

        public SourceServer(SourceServerDocument document)
        {
            ServerId = document.ServerId;
        }
    }
}
