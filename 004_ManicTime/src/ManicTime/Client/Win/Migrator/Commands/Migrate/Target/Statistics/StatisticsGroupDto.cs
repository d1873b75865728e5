/*
 * Holds an immutable statistics group and its list of StatisticsDto entries, as saved by
 * StatisticsDatabase. A new group is built with the short constructor, which leaves the id at 0,
 * the timestamp null and UpdatedUtcTime at DateTime.MinValue; that id makes SaveAsync create it.
 * After storage, the database's metadata callback calls SetMetadata to obtain a copy that carries
 * the stored id and timestamps. Update copies those values forward when other fields change, so a
 * later save updates the same document.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsGroupDto
    {
        private readonly int statisticsGroupId;
        private readonly string name;
        private readonly int displayOrder;

        private readonly int statisticsGroupType;
        private readonly int? chartType;
        private readonly int? groupBy;

        private readonly string timestamp;
        private readonly DateTime updatedUtcTime;

        private readonly IReadOnlyList<StatisticsDto> statistics;

        public int StatisticsGroupId => statisticsGroupId;
        public string Name => name;
        public int DisplayOrder => displayOrder;

        public int StatisticsGroupType => statisticsGroupType;
        public int? ChartType => chartType;
        public int? GroupBy => groupBy;

        public string Timestamp => timestamp;
        public DateTime UpdatedUtcTime => updatedUtcTime;

        public IReadOnlyList<StatisticsDto> Statistics => statistics;

        /// <summary>
        /// Used by deserialization, this constructor fills every field, including the stored id and
        /// both timestamps.
        /// </summary>
        [JsonConstructor]
        public StatisticsGroupDto(
            int statisticsGroupId, string name, int statisticsGroupType,
            int displayOrder, int? chartType, int? groupBy, 
            string timestamp, DateTime updatedUtcTime, IReadOnlyList<StatisticsDto> statistics) => 
            (this.statisticsGroupId, this.name, this.statisticsGroupType,
             this.displayOrder, 
             this.chartType, this.groupBy, 
             this.timestamp, this.updatedUtcTime,  
             this.statistics) 
            = 
            (statisticsGroupId, name, statisticsGroupType, 
            displayOrder, 
            chartType, groupBy, 
            timestamp, updatedUtcTime, 
            statistics);
        
        /// <summary>
        /// The id, timestamp and update time keep their default values, so a group built here
        /// counts as unsaved.
        /// </summary>
        public StatisticsGroupDto(
            string name, int statisticsGroupType,
            int displayOrder,
            int? chartType, int? groupBy,
            IReadOnlyList<StatisticsDto> statistics) => 
            (this.name, this.statisticsGroupType,
            this.displayOrder,
            this.chartType, this.groupBy,
            this.statistics) =
            (name, statisticsGroupType,
            displayOrder, 
            chartType, groupBy,  
            statistics);

        /// <summary>
        /// Keeps the id, Timestamp and UpdatedUtcTime from this instance and replaces every other
        /// field. The new statistics list replaces the old one as a whole rather than being merged
        /// with it.
        /// </summary>
        public StatisticsGroupDto Update(string name, int statisticsGroupType, int displayOrder,
            int? chartType, int? groupBy,
            IReadOnlyList<StatisticsDto> statistics) =>
            new StatisticsGroupDto(StatisticsGroupId, name, statisticsGroupType,
                displayOrder,
                chartType, groupBy,
                Timestamp, UpdatedUtcTime,
                statistics);

        /// <summary>
        /// Returns a copy instead of changing this instance, since every field is readonly. All
        /// other fields, including the statistics list, are carried over unchanged.
        /// </summary>
        public StatisticsGroupDto SetMetadata(int statisticsGroupId, string timestamp, DateTime updatedUtcTime) =>
            new StatisticsGroupDto(statisticsGroupId, Name, StatisticsGroupType,
                DisplayOrder,
                ChartType, GroupBy,
                timestamp, updatedUtcTime, 
                Statistics);
    }
}
