namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts
{
    /// <summary>
    /// Tag shortcut. The user can assign a shortcut to a combo of tags.
    /// When shortcut keys are pressed combo is applied to selected timelines.
    /// </summary>
    public class SourceTagShortcut
    {
        /// <summary>
        /// Gets or sets the tags for the shortcut
        /// </summary>
        public string[] TagGroups { get; set; }
        /// <summary>
        /// Gets or sets the notes for the shortcut
        /// </summary>
        public string Notes { get; set; }
        /// <summary>
        /// Gets or sets the key of the shortcut
        /// </summary>
        public char Key { get; set; }

        public const string Sql = "SELECT [Data] FROM [TagShortcut]";

        public SourceTagShortcut()
        {
        }

        /// <summary>A row holds the shortcut as JSON in its first column.</summary>
        public SourceTagShortcut(object[] row)
        {
            Newtonsoft.Json.JsonConvert.PopulateObject((string)row[0], this, JsonSettingsProvider.GetSettings());
        }
    }
}
