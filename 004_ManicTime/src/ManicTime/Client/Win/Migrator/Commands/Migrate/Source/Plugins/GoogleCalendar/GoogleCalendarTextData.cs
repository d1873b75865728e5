using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.GoogleCalendar
{
    [Serializable]
    public class GoogleCalendarTextData
    {
        public string TimelineKey { get; set; }
        public string EventPatterns { get; set; }
        public bool IsAttending { get; set; }

        public static GoogleCalendarTextData Deserialize(string textData) => SourceTextData.Deserialize<GoogleCalendarTextData>(textData);
    }
}
