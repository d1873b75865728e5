/*
 * Describes one source timeline. The JSON constructor fills the get-only columns selected by Sql.
 * The parameterless constructor leaves those columns at 0 or null, so an object built that way
 * carries only the settable server record columns. PluginKey, SyncChangesEnabled and
 * Timeline.AccessLog are never set in this class.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
	public class SourceTimeline
	{
		public int TimelineId { get; }
		public string TypeName { get; }
		public string DisplayName { get; }
		public int DisplayOrder { get; }
		public string GenericTypeName { get; }
		public string SourceTypeName { get; }
		public string SourceAddress { get; }
		public int UpdateInterval { get; }
		public string TextData { get; }

		/// <summary>
		/// Json.NET uses this constructor, matching JSON properties to parameter names.
		/// </summary>
		[Newtonsoft.Json.JsonConstructor]
		public SourceTimeline(int timelineId, string typeName, string displayName, int displayOrder, string genericTypeName, string sourceTypeName, string sourceAddress, int updateInterval, string textData)
		{
			TimelineId = timelineId;
			TypeName = typeName;
			DisplayName = displayName;
			DisplayOrder = displayOrder;
			GenericTypeName = genericTypeName;
			SourceTypeName = sourceTypeName;
			SourceAddress = sourceAddress;
			UpdateInterval = updateInterval;
			TextData = textData;
		}

		public const string Sql = "SELECT [Id], [TypeName], [DisplayName], [DisplayOrder], [GenericTypeName], [SourceTypeName], [SourceAddress], [UpdateInterval], [TextData] FROM [Timeline]";

		// The server-side timeline record columns (SourceDatabaseReader.SettingsAndDocuments.cs GetTimelineRecords).
		public int Uid { get; set; }
		public System.DateTime CreatedAt { get; set; }
		public int? CreatedBy { get; set; }
		public System.DateTime? UpdatedAt { get; set; }
		public int? UpdatedBy { get; set; }
		public int? DesignId { get; set; }
		public int? Type { get; set; }
		public int? ConnectedCookie { get; set; }

		public SourceTimeline()
		{
		}

		// Read by TargetCoreDatabase; the source keeps no value for them, so they stay empty.
		public string PluginKey { get; set; }
		public bool SyncChangesEnabled { get; set; }
		/// <summary>
		/// Created with the object and never replaced, so Timeline is never null and AccessLog can
		/// be set on it directly.
		/// </summary>
		public SourceTimelineEntity Timeline { get; } = new SourceTimelineEntity();
	}

	/// <summary>The timeline entity values the new storage keeps beside the timeline.</summary>
	public class SourceTimelineEntity
	{
		public string AccessLog { get; set; }
	}
}
