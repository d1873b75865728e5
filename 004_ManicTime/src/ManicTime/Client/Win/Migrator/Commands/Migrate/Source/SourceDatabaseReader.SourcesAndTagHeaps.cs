/*
 * Reads migration input from a SQL Server Compact source database as lazy sequences: named source
 * groups, per-tag-heap group lists and fixed-list activity rows. Each method is an iterator that
 * opens its own connection on first enumeration and disposes it when enumeration ends or the
 * enumerator is disposed, so callers must enumerate fully or dispose to release it. Cancellation
 * is checked before querying and again for every row, raising OperationCanceledException.
 * GetTagHeapGroupLists runs two queries on one connection and builds the first result into a
 * dictionary before streaming the second.
 */
using Autofac.Util;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Moves;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Tags;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Timeline;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Threading;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Returns only the requested names, sorted with a Pinyin, case- and accent-insensitive
        /// collation. Foreground-window system sources and types starting with 'Plugin.' are
        /// filtered out, and MovesNameData.XL_AS_FROM_SOURCES appends further SQL to the filter.
        /// </summary>
        public IEnumerable<SourceGroup> GetSources(CancellationToken cancellationToken, params string[] sourceNames)
        {
            using (SqlCeConnection conn = OpenConnection(cancellationToken))
            {
                // Each name becomes a positional parameter, so {"A", "B"} gives @name0 and @name1.
                // The IN clause lists these keys in parentheses, and the names travel only as
                // parameter values.
                KeyValuePair<string, object>[] parameters = sourceNames
                    .Select((x, i) => new KeyValuePair<string, object>("@name" + i, x))
                    .ToArray();
                string sql = $@"SELECT name
                                FROM FileSources where type != 'System.Timeline.SystemEventsForegroundWindowEventSource'
                                and type != 'System.Timeline.SystemEventsForegroundWindowTitleEventSource'
                                and name in {parameters.Select(x => x.Key).MakeString("(", ", ", ")")}
                                and type not like 'Plugin.%' {MovesNameData.XL_AS_FROM_SOURCES}
                                order by name COLLATE Chinese_Simplified_Pinyin_CI_AI";

                foreach (object[] itemArray in SqlCeUtil.EnumerateReader(conn, sql, parameters))
                {
                    // Checked per row, so a cancelled token stops a long read between yields.
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceGroup((string)itemArray[0]);
                }
            }
        }
        /// <summary>
        /// Yields one SourceGroupList per matching tag heap. The ids are integers joined straight
        /// into both IN clauses, so {3, 7} gives "in (3, 7)".
        /// </summary>
        public IEnumerable<SourceGroupList> GetTagHeapGroupLists(CancellationToken token, int[] groupIds)
        {
            // Because this is an iterator, this check runs when enumeration starts, not when the
            // method is called.
            token.ThrowIfCancellationRequested();
            using (FinkitLog.Stopwatch.StartIfVerbose("GetTagHeapGroupLists query"))
            using (SqlCeConnection connection = OpenConnection(token))
            {
                // This is built fully by ToDictionary before the second reader starts on the same
                // connection. Rows are grouped by tag heap id, and each group maps to the tag ids
                // that TagHeapTagIds extracts from the bracketed STRING_AGG text, such as "[4 ,
                // 9]".
                Dictionary<int, int[]> tagHeapIdToSelectedTagIds =
                    SqlCeUtil.EnumerateReader(connection, @"
                                               select SampleTagHeaps.tag_heap_id,  TagHeapSelectTagId.tagheaplist from SampleTagHeaps
                                               left join 
                                               (
                                               SELECT CT.tag_heap_id,'['+STRING_AGG(T.id, ' , ')+']' AS tagheaplist
                                               FROM ContainedTags CT
                                               JOIN Tags T ON T.id = CT.tag_id
                                               group by CT.tag_heap_id
                                               )TagHeapSelectTagId on TagHeapSelectTagId.tag_heap_id = SampleTagHeaps.tag_heap_id 
                                               where SampleTagHeaps.tag_heap_id in (" + string.Join(", ", groupIds) + ")")
                        .Select(TagHeapTagIds.Instance.ReadRow)
                        .GroupBy(TagHeapTagIds.Instance.GetTagHeapId)
                        .ToDictionary(TagHeapTagIds.Instance.GetGroupTagHeapId, TagHeapTagIds.Instance.GetOrderedTagIds);

                // The windowed subquery keeps one sample per sample block, the one with the lowest
                // id, so that join adds at most one row per heap. STUFF drops the first character
                // of each concatenated list, which for file items is the leading space, and each
                // list is wrapped in square brackets.
                string queryString = @"
                                               select SampleTagHeaps.tag_heap_id,FileItemList.fileitemlist as list ,TagHeapTagId.tagheaplist,lasttime_utc from SampleTagHeaps
                                               left join (select * from (SELECT Samples.id, Samples.sample_block_id,MIN(Samples.id) OVER(PARTITION BY Samples.sample_block_id) AS first_id FROM Samples) Samples where id = first_id) Samples on SampleTagHeaps.sample_block_id = Samples.sample_block_id
                                               left join
                                               (
                                               select FileItemJoints.tag_heap_id, 
                                               '[' +STUFF((SELECT ' ' + FileItems.separated_path_and_name_indexes FROM FileItemJoints J left join FileItems on FileItems.id = J.file_item_id WHERE (J.tag_heap_id = FileItemJoints.tag_heap_id) for XML PATH('')),1,1,'')++']'AS fileitemlist
                                               from FileItemJoints
                                               group by FileItemJoints.tag_heap_id
                                               )FileItemList on FileItemList.tag_heap_id = SampleTagHeaps.tag_heap_id

                                               left join 
                                               (
                                               select ContainedTags.tag_heap_id, 
                                               '['+STUFF((SELECT ' , ' + Tags.tagpath FROM ContainedTags C left join Tags on Tags.id = C.tag_id WHERE(C.tag_heap_id = ContainedTags.tag_heap_id)
                                               for XML PATH('')),1,1,'')+']'
                                               tagheaplist 
                                               from ContainedTags
                                               group by ContainedTags.tag_heap_id
                                               )TagHeapTagId on TagHeapTagId.tag_heap_id = SampleTagHeaps.tag_heap_id
                                   where SampleTagHeaps.tag_heap_id in (" + string.Join(", ", groupIds) + ")";

                token.ThrowIfCancellationRequested();
                foreach (object[] groupItemArray in SqlCeUtil.EnumerateReader(connection, queryString))
                {
                    token.ThrowIfCancellationRequested();
                    // Column 0 is the heap id as text, used both for parsing and as the key into
                    // the first query's dictionary. Columns 1 and 2 are the bracketed file-item
                    // and tag-path lists.
                    yield return
                        new SourceGroupList(
                        TagHeapIds.Parse((string)groupItemArray[0]),
                        FileItemLists.IsEmpty((string)groupItemArray[1]),
                        TagLists.FirstTagId((string)groupItemArray[2]),
                        SelectedTagIds.Get(tagHeapIdToSelectedTagIds, (string)groupItemArray[0])
                        );
                }

            }
        }

        public IEnumerable<SourceActivity> GetFixedListActivities(CancellationToken token, int groupId)
        {
            // As with the other iterators, this runs only on the first MoveNext.
            token.ThrowIfCancellationRequested();
            using (SqlCeConnection conn = OpenConnection(token))
            {
                // groupId is an int interpolated directly into the SQL text.
                string query = $"select ID, ListTypeB, RemarkB, TagHeapId, LastTimeUtc from FixedLists where SoursID = {groupId}";
                // The stopwatch times the query only until the first row arrives. The finally
                // block covers a query that returns no rows and an enumeration abandoned before
                // the first row.
                IDisposable disp = FinkitLog.Stopwatch.StartIfVerbose(SourceDatabaseNames.FixedLists + SourceDatabaseNames.SourseActivity + " query");
                try
                {
                    using (IEnumerator<object[]> reader = SqlCeUtil.EnumerateReader(conn, query).GetEnumerator())
                    {
                        while (reader.MoveNext())
                        {
                            object[] itemArray = reader.Current;
                            disp?.Dispose();
                            // Clearing the reference stops later rows and the finally block from
                            // disposing the stopwatch a second time.
                            disp = null;
                            token.ThrowIfCancellationRequested();
                            // ID, TagHeapId and LastTimeUtc are read as 64-bit values, and the
                            // timestamp is turned into a string by
                            // SourceDatabase.GetStringFromDateTime.
                            yield return new SourceActivity(
                                (long)itemArray[0],
                                (string)itemArray[1],
                                (string)itemArray[2],
                                (long)itemArray[3],
                                SourceDatabase.GetStringFromDateTime((long)itemArray[4]));
                        }
                    }
                }
                finally
                {
                    disp?.Dispose();
                }
            }
        }
    }
}
