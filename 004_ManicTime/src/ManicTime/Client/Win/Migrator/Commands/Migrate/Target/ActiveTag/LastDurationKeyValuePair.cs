/*
 * Holds one remembered timer duration as a string key paired with a TimeSpan. LastTimerDurations
 * keeps a list of these.
 */
using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastDurationKeyValuePair
    {
        private string key;
        private TimeSpan value;

        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        public TimeSpan Value
        {
            // The qualifier is required because the setter's implicit parameter is also named
            // value.
            get { return this.value; }
            set { this.value = value; }
        }

        public LastDurationKeyValuePair(string key, TimeSpan value)
        {
            this.key = key;
            this.value = value;
        }
    }
}
