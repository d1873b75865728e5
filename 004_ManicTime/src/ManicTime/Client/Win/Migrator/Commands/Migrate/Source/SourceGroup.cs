/*
 * Carries one source group as an immutable value. Its three constructors all pass into the JSON
 * constructor. The name-only constructor uses the name as the key as well. The server-row
 * constructor keeps only the id and display name, uses the server display name as the key, and
 * drops the other server values. WithoutFolder copies the group with FolderId cleared.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceGroup
    {
        public int GroupId { get; }

        public string DisplayName { get; }

        public int Color { get; }

        public byte[] Icon16 { get; }

        public byte[] Icon32 { get; }

        /// <summary>
        /// Null when the group belongs to no folder; WithoutFolder always produces null here.
        /// </summary>
        public int? FolderId { get; }

        public string TextData { get; }

        public string Key { get; }

        public bool DeleteWhenNotUsed { get; }

        public bool SkipColor { get; }

        /// <summary>
        /// Json.NET uses this constructor, matching JSON properties to parameter names.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public SourceGroup(int groupId, string displayName, int color, byte[] icon16, byte[] icon32, int? folderId, string textData, string key, bool deleteWhenNotUsed, bool skipColor)
        {
            this.GroupId = groupId;
            this.DisplayName = displayName;
            this.Color = color;
            this.Icon16 = icon16;
            this.Icon32 = icon32;
            this.FolderId = folderId;
            this.TextData = textData;
            this.Key = key;
            this.DeleteWhenNotUsed = deleteWhenNotUsed;
            this.SkipColor = skipColor;
        }

        /// <summary>
        /// Every property is get-only, so this returns a new instance; the icon arrays are shared
        /// with the original, not copied.
        /// </summary>
        public SourceGroup WithoutFolder()
        {
            return new SourceGroup(this.GroupId, this.DisplayName, this.Color, this.Icon16, this.Icon32, null, this.TextData, this.Key, this.DeleteWhenNotUsed, this.SkipColor);
        }

        /// <summary>
        /// Selects the same ten columns, in the same order, as the JSON constructor's parameters.
        /// </summary>
        public const string Sql = "SELECT [Id], [DisplayName], [Color], [Icon16], [Icon32], [FolderId], [TextData], [Key], [DeleteWhenNotUsed], [SkipColor] FROM [Group] ";

        /// <summary>A group known by its name only (SourceDatabaseReader.SourcesAndTagHeaps.cs).</summary>
        public SourceGroup(string displayName)
            : this(0, displayName, 0, null, null, null, null, displayName, false, false)
        {
        }

        /// <summary>A server group row (SourceDatabaseReader.ServerGroups.cs): its server values have no counterpart here.</summary>
        public SourceGroup(int groupId, string displayName, int serverId, string serverDisplayName, System.DateTime? serverTokenCreated, string serverTokenValue,
            string lastSynchronizationTimestamp, string lastSynchronizationUtcTimestamp, bool initialSynchronizationDone, string whereToSaveActivities)
            : this(groupId, displayName, 0, null, null, null, null, serverDisplayName, false, false)
        {
        }
    }
}
