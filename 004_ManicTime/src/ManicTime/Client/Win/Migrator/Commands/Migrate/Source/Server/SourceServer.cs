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
    }
}
