/*
 * Reads a Moves timeline's serialized text and puts its activity group and activity name into a
 * new property dictionary, always reporting success.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Moves;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.Moves
{
    public static class MovesHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var data = MovesTextData.Deserialize(textData);

            properties = new Dictionary<string, object>();
            // Both keys are set even when the value is null.
            properties["ActivityGroup"] = data.ActivityGroup;
            properties["ActivityName"] = data.ActivityName;

            return true;
        }
    }
}
