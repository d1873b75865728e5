namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// Immutable snapshot of one folder row read from the source database.
    /// </summary>
    public class SourceFolder
    {
        public int FolderId { get; }

        public string DisplayName { get; }

        public int Color { get; }

        public string Key { get; }

        public SourceFolder(int folderId, string displayName, int color, string key)
        {
            this.FolderId = folderId;
            this.DisplayName = displayName;
            this.Color = color;
            this.Key = key;
        }
    }
}
