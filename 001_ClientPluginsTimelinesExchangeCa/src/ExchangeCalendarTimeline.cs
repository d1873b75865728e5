/*
 * Keeps an Exchange calendar timeline's colour, username, encrypted password and calendar id in
 * the base class's Properties dictionary under string keys rather than in fields of its own. Each
 * getter reads with the same key its setter writes, so changing a key on only one side would stop
 * stored values from being found. The password is held only in encrypted form here, and the wizard
 * decrypts it for editing.
 */
using Finkit.ManicTime.Plugins.Timelines;
using System;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarTimeline : Timeline
    {
        public int Color
        {
            get => GetPropertyValueOrDefault<int>("Color");
            set => Properties["Color"] = value;
        }

        public string Username
        {
            get => GetPropertyValueOrDefault<string>("Username");
            set => Properties["Username"] = value;
        }

        public string EncryptedPassword
        {
            get => GetPropertyValueOrDefault<string>("EncryptedPassword");
            set => Properties["EncryptedPassword"] = value;
        }

        public string ExchangeCalendarId
        {
            get => GetPropertyValueOrDefault<string>("ExchangeCalendarId");
            set => Properties["ExchangeCalendarId"] = value;
        }

        public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
