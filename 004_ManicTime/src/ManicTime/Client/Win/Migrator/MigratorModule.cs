/*
 * Sets up the migrator's Autofac registrations and a settings source that takes in updated recent
 * searches. MigratorModule.Load wires the Sqlite document database, the target databases, progress
 * reporting and a settings target, so commands can resolve them from one container. Most database
 * types can be resolved either as their concrete class or through their interface.
 * MigratorSettingsSourceSource holds settings in memory, and its UpdateAsync copies one field from
 * a newer settings object into them.
 */
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Utils;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Moves;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Shared.Storage.AppSettings;
using Shared.Storage.DocumentDb;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;
using Shared.Storage.Timesheets;

namespace ManicTime.Client.Win.Migrator
{
    public class MigratorModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // SingleInstance makes every resolve in this container return the same
            // ApplicationController.
            builder
                .RegisterType<ApplicationController>()
                .SingleInstance();
            // A lambda registration with no lifetime set is instance-per-dependency in Autofac, so
            // each consumer gets a new GetSnapshot() result, not one shared snapshot.
            builder
                .Register(x => x.Resolve<GlobalAppSettings>().GetSnapshot());
            
            // The database is built by the Sqlite provider from a resolved SqliteSequence. It can
            // be requested as either SqlDocumentDatabase or DocumentDatabase, but not as its
            // concrete type.
            builder
                .Register(x => x.Resolve<SqliteDocumentDatabaseProvider>().Create(x.Resolve<SqliteSequence>()))
                .As<SqlDocumentDatabase>()
                .As<DocumentDatabase>();
            builder
                .RegisterType<SettingsDatabase>()
                .AsSelf().As<ISettingsDatabase>()
                ;
            builder
                .RegisterType<TimesheetDatabase>()
                .AsSelf().As<ITimesheetDatabase>()
                ;
            
            builder
                .RegisterType<RecentSearchesDatabase>()
                .AsSelf().As<IRecentSearchesDatabase>()
                ;
            // TargetCoreDatabase, TagCombinationListDatabase, LastActiveTagDatabase and
            // StatisticsDatabase are registered only as themselves, so consumers must ask for the
            // concrete class.
            builder
                .RegisterType<TargetCoreDatabase>()
                .AsSelf()
                ;
            builder
                .RegisterType<TagCombinationListDatabase>()
                .AsSelf()
                ;
            builder
                .RegisterType<TagSourceInstanceDatabase>()
                .AsSelf().As<ITagSourceInstanceDatabase>()
                ;
            builder
                .RegisterType<LastActiveTagDatabase>()
                .AsSelf()
                ;
            builder
                .RegisterType<QuickBooksSettingsDatabase>()
                .AsSelf().As<IQuickBooksSettingsDatabase>()
                ;
            builder
                .RegisterType<StatisticsDatabase>()
                .AsSelf()
                ;
            builder
                .RegisterType<ProgressReport>()
                .As<ProgressReport>()
                ;
            // ProtectedStringCipher is exposed only as ISettingsTarget, so resolving
            // ProtectedStringCipher directly fails.
            builder
                .RegisterType<ProtectedStringCipher>()
                .As<ISettingsTarget>();
        }
    }
    
    public class MigratorSettingsSourceSource : MemorySettingsSource, IDynamicSettingsSourceUpdater
    {
        public MigratorSettingsSourceSource(DynamicSettings settings) : base(settings)
        {
        }

        /// <summary>
        /// Only RecentSearches is copied from the incoming settings. All other current values stay
        /// unchanged, and the work finishes synchronously, so the returned task is already
        /// complete.
        /// </summary>
        public Task UpdateAsync(DynamicSettings settings, CancellationToken cancellationToken)
        {
            CurrentSettings.RecentSearches = settings.RecentSearches;
            return Task.FromResult(true);
        }
    }
}
