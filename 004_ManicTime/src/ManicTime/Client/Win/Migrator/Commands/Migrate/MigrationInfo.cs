/*
 * Holds the id mappings built up during a migration: source server ids to target server id
 * strings, source timeline ids to target timelines, and an optional primary source server, plus a
 * process-wide flag for whether the migration completed.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    using System.Collections.Generic;
    using Autofac;

    using Finkit.ManicTime.Shared;
    using Finkit.ManicTime.Shared.StartupServices;

    using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
    using ManicTime.Client.Win.Migrator.Commands.Migrate.Target;
    using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;

    public class MigrationInfo
    {
        /// <summary>
        /// Created in the constructor and handed out by reference through the property, so callers
        /// fill and read the same instance.
        /// </summary>
        private readonly Dictionary<int, string> sourceServerIdToTargetServerIdMap;

        private int? primarySourceServerId;

        private readonly Dictionary<int, ViewTimeline> sourceTimelineIdToTargetTimelineMap;

        public Dictionary<int, string> SourceServerIdToTargetServerIdMap => this.sourceServerIdToTargetServerIdMap;

        public int? PrimarySourceServerId
        {
            get => this.primarySourceServerId;

            private set => this.primarySourceServerId = value;
        }

        public Dictionary<int, ViewTimeline> SourceTimelineIdToTargetTimelineMap => this.sourceTimelineIdToTargetTimelineMap;

        public MigrationInfo()
        {
            this.sourceTimelineIdToTargetTimelineMap = new Dictionary<int, ViewTimeline>();
            this.sourceServerIdToTargetServerIdMap = new Dictionary<int, string>();
        }

        /// <summary>
        /// Passing null clears any primary server set earlier.
        /// </summary>
        public void SetPrimaryServer(int? primarySourceServerId)
        {
            this.PrimarySourceServerId = primarySourceServerId;
        }
    }

    public static class MigrationResult
    {
        /// <summary>
        /// Static, so one value is shared by every caller in the process.
        /// </summary>
        public static bool Completed { get; set; }
    }
}
