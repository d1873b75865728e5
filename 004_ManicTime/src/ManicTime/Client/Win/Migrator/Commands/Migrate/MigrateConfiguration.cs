/*
 * Immutable holder of the source database path and its password, built by
 * MigrateConfigurationStartupService and registered in the Autofac container for later services.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    public class MigrateConfiguration
    {
        public string SourceDatabasePath { get; }
        
        public string DatabasePassword { get; }

        public MigrateConfiguration(
            string sourceDatabasePath,
            string databasePassword)
        {
            this.SourceDatabasePath = sourceDatabasePath;
            this.DatabasePassword = databasePassword;
        }
    }
}
