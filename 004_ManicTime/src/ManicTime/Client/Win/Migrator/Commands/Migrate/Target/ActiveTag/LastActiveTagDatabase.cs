/*
 * Writes migrated active-tag state into a shared DocumentDatabase: the tag controller, the last
 * stopwatch tag, the last pomodoro work and break tags, and the last timer durations. The
 * constructor registers a default document configuration for each of these four types. Each update
 * method then hands its argument to CreateAsync with the caller's cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastActiveTagDatabase
    {
        private readonly DocumentDatabase _documentDatabase;

        public LastActiveTagDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;

            // Registering in the constructor means every stored type is configured before any
            // update method on this instance can run.
            _documentDatabase.Configure<LastActiveTagController>(DocumentConfiguration.Create<LastActiveTagController>());
            _documentDatabase.Configure<LastStopwatchTag>(DocumentConfiguration.Create<LastStopwatchTag>());
            _documentDatabase.Configure<LastPomodoroTag>(DocumentConfiguration.Create<LastPomodoroTag>());
            _documentDatabase.Configure<LastTimerDurations>(DocumentConfiguration.Create<LastTimerDurations>());
        }

        public async Task UpdateLastActiveTagControllerAsync(LastActiveTagController lastActiveTagController, CancellationToken cancellationToken)
        {
            // ConfigureAwait(false) lets the continuation resume off the caller's synchronization
            // context, such as a UI thread.
            await _documentDatabase.CreateAsync(lastActiveTagController, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastStopwatchTagAsync(LastStopwatchTag lastStopwatchTag, CancellationToken cancellationToken)
        {
            await _documentDatabase.CreateAsync(lastStopwatchTag, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastPomodoroTagAsync(LastPomodoroTag lastPomodoroTag, CancellationToken cancellationToken)
        {
            await _documentDatabase.CreateAsync(lastPomodoroTag, cancellationToken).ConfigureAwait(false);
        }
        
        public async Task UpdateLastTimerDurationsAsync(LastTimerDurations lastTimerDurations, CancellationToken cancellationToken)
        {
            await _documentDatabase.CreateAsync(lastTimerDurations, cancellationToken).ConfigureAwait(false);
        }
    }
}
