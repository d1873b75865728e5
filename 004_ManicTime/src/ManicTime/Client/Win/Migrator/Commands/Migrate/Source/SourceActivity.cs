/*
 * Holds one activity row from the source database as an immutable value, along with the table name
 * and query it is read with. Every constructor chains into the seven-argument one. The
 * nine-argument form adds tags and an activity type. The five-argument form adapts a fixed-list
 * row: it casts the long ids to int and parses lastTime into both start and end, which gives zero
 * duration. Tags and ActivityType keep their null or default values unless the nine-argument form
 * is used.
 */
using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
	public class SourceActivity
	{
		private readonly int activityId;

		private readonly string displayName;

		private readonly int? groupId;

		private readonly int? groupListId;

		private readonly DateTimeOffset startTime;

		private readonly DateTimeOffset endTime;

		private readonly string textData;

		public int ActivityId
		{
			get
			{
				return this.activityId;
			}
		}

		public string DisplayName
		{
			get
			{
				return this.displayName;
			}
		}

		public int? GroupId
		{
			get
			{
				return this.groupId;
			}
		}

		public int? GroupListId
		{
			get
			{
				return this.groupListId;
			}
		}

		public DateTimeOffset StartTime
		{
			get
			{
				return this.startTime;
			}
		}

		public DateTimeOffset EndTime
		{
			get
			{
				return this.endTime;
			}
		}

		public string TextData
		{
			get
			{
				return this.textData;
			}
		}

		public SourceActivity(int activityId, string displayName, int? groupId, int? groupListId, DateTimeOffset startTime, DateTimeOffset endTime, string textData)
		{
			this.activityId = activityId;
			this.displayName = displayName;
			this.groupId = groupId;
			this.groupListId = groupListId;
			this.startTime = startTime;
			this.endTime = endTime;
			this.textData = textData;
		}

		public const string TableName = "Activity";

		/// <summary>
		/// The selected columns follow the constructor parameter order, with ActivityTypeId last.
		/// </summary>
		public const string Sql = "SELECT [Id], [DisplayName], [GroupId], [GroupListId], [StartTime], [EndTime], [TextData], [ActivityTypeId] FROM [" + TableName + "]";

		/// <summary>The tags of the activity, in the order the source holds them.</summary>
		public string[] Tags { get; }

		public Entry.SourceActivityType ActivityType { get; }

		/// <summary>
		/// Fills the base fields first through the chained constructor and only then sets the two
		/// extra properties. The tags array is stored as given, not copied.
		/// </summary>
		public SourceActivity(int activityId, string displayName, int? groupId, int? groupListId, DateTimeOffset startTime, DateTimeOffset endTime, string textData, string[] tags, Entry.SourceActivityType activityType)
			: this(activityId, displayName, groupId, groupListId, startTime, endTime, textData)
		{
			this.Tags = tags;
			this.ActivityType = activityType;
		}

		/// <summary>A fixed-list row (SourceDatabaseReader.SourcesAndTagHeaps.cs): remark as name, list type as text data.</summary>
		public SourceActivity(long id, string listType, string remark, long tagHeapId, string lastTime)
			: this((int)id, remark, null, (int)tagHeapId, DateTimeOffset.Parse(lastTime), DateTimeOffset.Parse(lastTime), listType)
		{
		}
	}
}
