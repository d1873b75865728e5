namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    using System;

    /// <summary>
    /// Single tag source item with tags and notes
    /// </summary>
    public class SourceTagSourceItem
    {
        /// <summary>
        /// Gets or sets the tags
        /// </summary>
        public string[] Tags { get; set; }
        /// <summary>
        /// Gets or sets the notes
        /// </summary>
        public string Notes { get; set; }
    }
}
