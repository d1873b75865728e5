namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// Settings for storing the server tag source
    /// </summary>
    public class SourceServerTagSourceSettings
    {
        /// <summary>
        /// Gets or sets the id of the server
        /// </summary>
        public int ServerId { get; set; }
    }
}
