/*
 * Wraps the list of last-used timer durations so LastActiveTagDatabase can store them as one
 * document. The list is kept by reference, so later changes by the caller show through.
 */
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastTimerDurations
    {
        private List<LastDurationKeyValuePair> durationList;

        public List<LastDurationKeyValuePair> DurationList
        {
            get { return durationList; }
            set { durationList = value; }
        }

        public LastTimerDurations(List<LastDurationKeyValuePair> durationList)
        {
            this.durationList = durationList;
        }
    }
}
