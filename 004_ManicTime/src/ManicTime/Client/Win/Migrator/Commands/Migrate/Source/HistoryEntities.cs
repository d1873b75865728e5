namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>The type names of the plugin timelines the migration treats apart.</summary>
    public static class HistoryEntities
    {
        public const string GoogleCalendarCom = "ManicTime/GoogleCalendar";
        public const string MovesApp = "ManicTime/Moves";
        public const string OutlookCalendar = "ManicTime/OutlookCalendar";
        public const string SkypeCalls = "ManicTime/SkypeCalls";
        public const string ServerTimeline = "ManicTime/ServerTimeline";
        public const string ExchangeConversationHistoryCalls = "ManicTime/ExchangeConversationHistoryCalls";
        public const string ExchangeCalendar = "ManicTime/ExchangeCalendar";
        public const string AutoTagTimeline = "ManicTime/AutoTag";
    }
}
