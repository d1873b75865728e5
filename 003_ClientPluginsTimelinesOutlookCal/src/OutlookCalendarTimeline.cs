/*
 * Keeps an Outlook calendar timeline's import settings in the base class's Properties bag under
 * lower-case keys: the calendars to read, whether groups follow Outlook categories, and a color
 * scheme name.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarTimeline : Timeline
    {        
        /// <summary>
        /// The update interval the wizard offers, in seconds (15 minutes).
        /// </summary>
        public const string DefaultUpdateInterval = "900";

        public List<OutlookCalendar> OutlookCalendars
        {
            // An absent list is replaced by an empty one that is stored back. Items added to the
            // returned list therefore remain in Properties.
            get { return GetPropertyValueOrDefault<List<OutlookCalendar>>("outlookcalendars") ?? (OutlookCalendars = new List<OutlookCalendar>()); }
            set { Properties["outlookcalendars"] = value; }
        }

        public bool UseCategories
        {
            // A missing value defaults to true, and that default is written back to Properties on
            // the first read.
            get { bool? useCategories = GetPropertyValueOrDefault<bool?>("usecategories") ?? (UseCategories = true); return (bool)useCategories; }
            set { Properties["usecategories"] = value; }
        }

        public string CategoriesColorScheme
        {
            // This setting has no default and reads as null until it is set.
            get { return GetPropertyValueOrDefault<string>("categoriescolorscheme"); }
            set { Properties["categoriescolorscheme"] = value; }
        }

        public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : 
            base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
