/*
 * Holds one row from the GroupList table, read through Sql: its id, delete flag, optional color
 * and the ids of the groups it contains.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceGroupList
    {
        public int GroupListId { get; }

        public bool DeleteWhenNotUsed { get; }

        public int? Color { get; }

        /// <summary>
        /// Keeps the array it was given, not a copy, so changes made by the caller show here.
        /// </summary>
        public int[] GroupIds { get; }

        public SourceGroupList(int groupListId, bool deleteWhenNotUsed, int? color, int[] groupIds)
        {
            GroupListId = groupListId;
            DeleteWhenNotUsed = deleteWhenNotUsed;
            Color = color;
            GroupIds = groupIds;
        }

        public const string Sql = "SELECT [Id], [DeleteWhenNotUsed], [Color], [GroupIds] FROM [GroupList] ";
    }
}
