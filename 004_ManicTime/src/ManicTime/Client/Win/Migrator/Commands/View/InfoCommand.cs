using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommandLine;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Processes;

namespace ManicTime.Client.Win.Migrator.Commands.View
{
    /// <summary>
    /// Opens the source database with its password and prints what the migration would read: the
    /// storage settings, and each timeline with its number of activities.
    /// </summary>
    [Verb("info", HelpText = "Shows what the old database holds for the migration.")]
    public class InfoCommand : ICommand
    {
        [Option('s', "source", Default = "ManicTime.sdf", HelpText = "Path of the source database.")]
        public string SourceDatabase { get; set; }

        [Option('p', "password", HelpText = "Password of the source database.")]
        public string Password { get; set; }

        public Task<int> RunAsync(CancellationToken cancellationToken)
        {
            try
            {
                var reader = new SourceDatabaseReader(SourceDatabase, Password);
                reader.AssertPassword(cancellationToken);
                ConsoleUtils.WriteInfo($"Source database: {SourceDatabase}");

                var settings = reader.GetDatabaseSettings(cancellationToken);
                ConsoleUtils.WriteInfo(settings == null
                    ? "Storage settings: none"
                    : $"Storage settings: DatabaseId={settings.DatabaseId}, InstanceName={settings.InstanceName}, " +
                      $"IsDefaultInstanceName={settings.IsDefaultInstanceName}, Files={string.Join(";", settings.Files ?? new string[0])}");

                var timelines = reader.GetTimelines(cancellationToken).ToArray();
                ConsoleUtils.WriteInfo($"Timelines: {timelines.Length}");
                foreach (var timeline in timelines)
                {
                    var activities = reader.CountActivities(timeline.TimelineId, cancellationToken);
                    ConsoleUtils.WriteInfo($"  {timeline.TimelineId} {timeline.DisplayName} ({timeline.TypeName}): {activities} activities");
                }
                return Task.FromResult(0);
            }
            catch (Exception ex)
            {
                var important = FileLocker.FindImportantException(ex);
                ConsoleUtils.WriteError($"{important.GetType().Name}: {important.Message}");
                return Task.FromResult(1);
            }
        }
    }
}
