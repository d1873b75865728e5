namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts
{
    /// <summary>A tag combination reachable by a shortcut, as the new settings hold it.</summary>
    public class TagShortcut
    {
        public string[] Tags { get; set; }
        public string Notes { get; set; }
        public char Key { get; set; }
    }
}
