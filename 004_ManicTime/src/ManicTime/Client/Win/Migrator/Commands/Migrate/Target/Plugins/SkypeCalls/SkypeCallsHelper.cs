/*
 * Gives a Skype calls timeline the schema name of the outgoing events history entity in place of
 * its generic type name.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Showtime;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.SkypeCalls
{
    public static class SkypeCallsHelper
    {
        public static bool MigrateTargetValues(out string schemaName)
        {
            schemaName = HistoryEntityServices.OutgoingEventsV1TimelineHistoryEntity.SchemaName;

            return true;
        }
    }
}
