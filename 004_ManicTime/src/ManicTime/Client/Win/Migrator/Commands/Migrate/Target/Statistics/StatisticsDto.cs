/*
 * Holds one immutable statistic entry inside a statistics group, serialized with Json.NET.
 * Deserialization and both factory methods all go through the full constructor. The factories fill
 * one of two shapes and leave the other shape's fields null. The group shape carries a key, group
 * keys, folder keys, an operator and visibility. The top shape carries a count, a type and a
 * single folder key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsDto
    {
        private readonly string key;
        private readonly string name;
        private readonly int color;

        private readonly string schemaName;
        private readonly string statisticsType;

        private readonly int? topCount;
        private readonly int? topType;

        private readonly IReadOnlyList<StatisticsGroupKeyDto> groupKeys;
        private readonly IReadOnlyList<string> folderKeys;
        private readonly string folderKey;
        private readonly string @operator;
        private readonly bool? isVisible;

        public string Key => key;
        public string Name => name;
        public int Color => color;

        public string SchemaName => schemaName;
        public string StatisticsType => statisticsType;

        public int? TopCount => topCount;
        public int? TopType => topType;
         
        public IReadOnlyList<StatisticsGroupKeyDto> GroupKeys => groupKeys;

        public IReadOnlyList<string> FolderKeys => folderKeys;
        public string FolderKey => folderKey;
        public string Operator => @operator;
        public bool? IsVisible => isVisible;

        /// <summary>
        /// The arrays are stored by reference as the IReadOnlyList fields. A caller that keeps an
        /// array can therefore still change its items after construction.
        /// </summary>
        [JsonConstructor]
        public StatisticsDto(
            string key, string name, int color,
            string schemaName, string statisticsType,
            int? topCount, int? topType, StatisticsGroupKeyDto[] groupKeys,
            string[] folderKeys, string folderKey,
            string @operator, bool? isVisible) => 
            (this.key, this.name, this.color, this.schemaName, this.statisticsType, 
                this.topCount, this.topType, this.groupKeys, 
                this.folderKeys, this.folderKey, 
                this.@operator, this.isVisible)
            =
            (key, name, color, schemaName, statisticsType, 
                topCount, topType, groupKeys, 
                folderKeys, folderKey, 
                @operator, isVisible);

        /// <summary>
        /// Top count, top type and the single folder key stay null. Because isVisible is a plain
        /// bool here and is widened to bool?, every group statistic carries a visibility value.
        /// </summary>
        public static StatisticsDto CreateGroupStatisticsDto(string key, string name, int color,
            string schemaName, string statisticsType,
            StatisticsGroupKeyDto[] groupKeys,
            string[] folderKeys, string @operator, bool isVisible) => 
            new StatisticsDto(key, name, color, 
                schemaName, statisticsType, 
                null, null, groupKeys, 
                folderKeys, null,  
                @operator, isVisible);

        /// <summary>
        /// Key, group keys, folder keys, operator and visibility stay null. As a result, Key is
        /// null for every statistic built by this method.
        /// </summary>
        public static StatisticsDto CreateTopStatisticsDto(string name, int color,
            string schemaName, string statisticsType,
            int topCount, int topType,
            string folderKey) => 
            new StatisticsDto(null, name, color,
                schemaName, statisticsType,
                topCount, topType, null,
                null, folderKey,
                null, null);
    }
}
