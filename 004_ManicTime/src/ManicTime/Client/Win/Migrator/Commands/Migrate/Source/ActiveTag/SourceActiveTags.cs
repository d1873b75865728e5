using System;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    /// <summary>The tag and note pair the active-tag settings documents hold.</summary>
    public class SourceTagNoteCombination
    {
        public string[] Tags { get; set; }
        public string Notes { get; set; }
    }

    public class SourceLastActiveTagController
    {
        public string ActiveController { get; set; }
    }

    public class SourceLastStopwatchTag : SourceTagNoteCombination
    {
    }

    public class SourceLastPomodoroTag
    {
        public SourceTagNoteCombination WorkTag { get; set; }
        public SourceTagNoteCombination BreakTag { get; set; }
    }

    public class SourceLastTimerDurations
    {
        public List<KeyValuePair<string, TimeSpan>> DurationList { get; set; }
    }
}
