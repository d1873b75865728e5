/*
 * Holds one source folder as an immutable value: id, display name, color and key. It is built from
 * a Folder table row selected by SqlSelectFromFolders, or from a server folder whose string id is
 * parsed, with 0 used when parsing fails.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceFolder
    {
        public int FolderId { get; }

        public string DisplayName { get; }

        public int Color { get; }

        public string Key { get; }

        /// <summary>
        /// Json.NET uses this constructor, matching JSON properties to parameter names.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public SourceFolder(int folderId, string displayName, int color, string key)
        {
            this.FolderId = folderId;
            this.DisplayName = displayName;
            this.Color = color;
            this.Key = key;
        }

        /// <summary>
        /// The trailing space lets further SQL text be appended directly.
        /// </summary>
        public const string SqlSelectFromFolders = "SELECT [Id], [DisplayName], [Color], [Key] FROM [Folder] ";

        /// <summary>A server folder (SourceDatabaseReader.ServerGroups.cs): a non-numeric id becomes 0.</summary>
        public SourceFolder(string folderId, string displayName, int color, string key)
            : this(int.TryParse(folderId, out var id) ? id : 0, displayName, color, key)
        {
        }
    }
}
