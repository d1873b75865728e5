/*
 * Turns the serialized settings of an auto-tag timeline into a property dictionary, copying three
 * flags as they are, defaulting a missing gap length to zero and adding the other settings only
 * when they have a value.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto;
using System;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.AutoTagTimeline
{
    public static class AutoTagTimelineHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var data = AutoTagTimelineTextData.Deserialize(textData);

            // Some formerly Boolean allowed also null.
            properties = new Dictionary<string, object>();
            properties["ApplyToInputTimeline"] = data.ApplyToInputTimeline;
            properties["ApplyWhenActive"] = data.ApplyWhenActive;
            properties["ApplyWhenAway"] = data.ApplyWhenAway;
            // A null gap length is stored as 0, so this key is always present.
            properties["GapLength"] = data.GapLength == null ? 0 : data.GapLength.Value;

            var autoTagActive = data.AutoTagActive;
            // Null optional settings get no key, so readers must test for presence; AutoTagActive
            // goes under the key AutoTag.
            if (autoTagActive != null)
                properties["AutoTag"] = data.AutoTagActive;

            if (data.MinAwayMergeLength != null)
                properties["MinAwayMergeLength"] = data.MinAwayMergeLength;

            if (data.MinActiveMergeLength != null)
                properties["MinActiveMergeLength"] = data.MinActiveMergeLength;

            if (data.MinSplitLength != null)
                properties["MinSplitLength"] = data.MinSplitLength;

            if (data.IntegrationTimelineKey != null)
                properties["IntegrationTimelineKey"] = data.IntegrationTimelineKey;

            return true;
        }
    }
}
