/*
 * Reads the serialized text of an Exchange calendar timeline and copies four fields of its nested
 * event data into a new property dictionary, keyed by the field names.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeCalendar.Dto;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeCalendar
{
    public static class ExchangeCalendarHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var data = ExchangeCalendarTextData.Deserialize(textData);

            properties = new Dictionary<string, object>();
            // All four values come from the nested ExchangeEventTextData object and are stored
            // even when null.
            properties["Attendance"] = data.ExchangeEventTextData.Attendance;
            properties["EventCategories"] = data.ExchangeEventTextData.EventCategories;
            properties["SimpleClassifications"] = data.ExchangeEventTextData.SimpleClassifications;
            properties["ClientOrder"] = data.ExchangeEventTextData.ClientOrder;

            return true;
        }
    }
}
