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
    }
}
