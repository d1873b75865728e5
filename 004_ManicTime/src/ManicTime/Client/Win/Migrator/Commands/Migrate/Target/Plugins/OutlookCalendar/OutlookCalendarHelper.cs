/*
 * Reads an Outlook calendar timeline's serialized text and puts its event categories and simple
 * classifications into a new property dictionary, always reporting success.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.OutlookCalendar
{
    public static class OutlookCalendarHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var data = OutlookCalendarTextData.Deserialize(textData);

            properties = new Dictionary<string, object>();
            // Values are stored as deserialized, null included.
            properties["EventCategories"] = data.EventCategories;
            properties["SimpleClassifications"] = data.SimpleClassifications;

            return true;
        }
    }
}
