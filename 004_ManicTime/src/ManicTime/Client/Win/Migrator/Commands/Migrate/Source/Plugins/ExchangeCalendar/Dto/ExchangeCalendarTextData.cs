using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeCalendar.Dto
{
    [Serializable]
    public class ExchangeCalendarTextData
    {
        public ExchangeEventTextData ExchangeEventTextData { get; set; } = new ExchangeEventTextData();

        public static ExchangeCalendarTextData Deserialize(string textData) => SourceTextData.Deserialize<ExchangeCalendarTextData>(textData);
    }

    [Serializable]
    public class ExchangeEventTextData
    {
        public string Attendance { get; set; }
        public string EventCategories { get; set; }
        public string SimpleClassifications { get; set; }
        public int ClientOrder { get; set; }
    }
}
