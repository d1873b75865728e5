/*
 * Describes a source database. Its id, instance name and default-instance flag are fixed at
 * construction. The view path, server-view flag and file list are settable afterwards and stay
 * null until assigned.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
	public class SourceDatabaseSettings
	{
		private readonly string databaseId;

		private readonly string instanceName;

		private readonly bool? isDefaultInstanceName;

		public string DatabaseId
		{
			get
			{
				return this.databaseId;
			}
		}

		public string InstanceName
		{
			get
			{
				return this.instanceName;
			}
		}

		public bool? IsDefaultInstanceName
		{
			get
			{
				return this.isDefaultInstanceName;
			}
		}

		public SourceDatabaseSettings(string databaseId, string instanceName, bool? isDefaultInstanceName)
		{
			this.databaseId = databaseId;
			this.instanceName = instanceName;
			this.isDefaultInstanceName = isDefaultInstanceName;
		}

		public string ViewPath { get; set; }

		public bool? IsServerView { get; set; }

		/// <summary>The database files the old storage used.</summary>
		public string[] Files { get; set; }
	}
}
