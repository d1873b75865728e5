using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
    [Serializable]
    public class AutoTagTimelineTextData
    {
        public ApplyTo ApplyToInputTimeline { get; set; }
        public bool ApplyWhenActive { get; set; }
        public bool ApplyWhenAway { get; set; }
        public int? GapLength { get; set; }
        public AutoTagType? AutoTagActive { get; set; }
        public int? MinAwayMergeLength { get; set; }
        public int? MinActiveMergeLength { get; set; }
        public int? MinSplitLength { get; set; }
        public string IntegrationTimelineKey { get; set; }

        public static AutoTagTimelineTextData Deserialize(string textData) => SourceTextData.Deserialize<AutoTagTimelineTextData>(textData);
    }
}
