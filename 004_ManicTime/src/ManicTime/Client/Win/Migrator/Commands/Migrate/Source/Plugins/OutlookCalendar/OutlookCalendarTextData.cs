/*
 * Holds an Outlook Calendar plugin source's settings: a list of calendars, each with name, integer
 * color and id, plus category options. The settings are rebuilt from stored text through
 * SourceTextData.Deserialize.
 */
using System;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar
{
    [Serializable]
    public class OutlookCalendarTextData
    {
        public List<OutlookCalendar> OutlookCalendars { get; set; }
        /// <summary>
        /// Being nullable, UseCategories stays null when the stored text leaves it unset, which is
        /// distinct from false.
        /// </summary>
        public bool? UseCategories { get; set; }

        public string EventCategories { get; set; }
        public string SimpleClassifications { get; set; }

        public static OutlookCalendarTextData Deserialize(string textData) => SourceTextData.Deserialize<OutlookCalendarTextData>(textData);
    }
    [Serializable]
    public class OutlookCalendar
    {
        public string Name { get; set; }
        public int Color { get; set; }
        public string OutlookCalendarId { get; set; }
    }
}
