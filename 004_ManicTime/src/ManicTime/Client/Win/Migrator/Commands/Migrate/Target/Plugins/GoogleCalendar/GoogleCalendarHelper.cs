/*
 * Reads a Google Calendar timeline's serialized text, returning the timeline key stored in it and
 * a property dictionary holding its event patterns and attendance flag.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.GoogleCalendar;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.GoogleCalendar
{
    public static class GoogleCalendarHelper
    {
        public static bool MigrateTargetValues(string textData, out string viewTimelineKey, out Dictionary<string, object> properties)
        {
            var data = GoogleCalendarTextData.Deserialize(textData);
            // This key replaces the view timeline key that TimelinePluginsHelper would otherwise
            // pass on.
            viewTimelineKey = data.TimelineKey;

            properties = new Dictionary<string, object>();
            properties["EventPatterns"] = data.EventPatterns;
            properties["IsAttending"] = data.IsAttending;

            return true;
        }
    }
}
