namespace ManicTime.Client.Win.Migrator.Commands
{
    /// <summary>When set, timelines and folders are read from this JSON export instead of the source database.</summary>
    public static class MigrateTimelinesCommand
    {
        public static string ImportTimelinesAndFoldersFromJsonFile { get; set; }
    }

    /// <summary>When set, groups are read from this JSON export instead of the source database.</summary>
    public static class MigrateGroupsCommand
    {
        public static string ImportGroupsJsonFile { get; set; }
    }
}
