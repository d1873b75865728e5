namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags
{
    /// <summary>A pinned tag combination, as the new settings hold it.</summary>
    public class PinnedTag
    {
        public string[] Tags { get; set; }
        public string Notes { get; set; }
    }
}
