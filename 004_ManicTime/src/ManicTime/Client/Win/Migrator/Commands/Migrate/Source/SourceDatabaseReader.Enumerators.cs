using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The missing halves of the statistics enumerators of SourceDatabaseReader.StatisticsEnumerators.cs, and the
    /// helpers their MoveNext calls: open the connection, run the query, convert a value, create
    /// a record and set one of its members.
    /// </summary>
    public partial class SourceDatabaseReader
    {
        internal sealed partial class GroupStatisticsGroupEnumerator
        {
            private int state;
            private SourceDbGroupStatisticsGroup current;
            private int initialThreadId;
            public SourceDatabaseReader Reader;
            private CancellationToken cancelToken;
            public CancellationToken CancelToken;
            private IDisposable disposable;
            private SqlCeConnection connection;
            private IEnumerator<object[]> rows;

            [DebuggerHidden]
            public GroupStatisticsGroupEnumerator(int state)
            {
                this.state = state;
                initialThreadId = Environment.CurrentManagedThreadId;
            }

            [DebuggerHidden]
            void IDisposable.Dispose()
            {
                var currentState = state;
                if (currentState != -5 && currentState != -4 && currentState != -3 && currentState != 1)
                {
                    return;
                }
                try
                {
                    if (currentState == -5 || currentState == -4 || currentState == 1)
                    {
                        try
                        {
                            if (currentState == -5 || currentState == 1)
                            {
                                CloseRows();
                            }
                        }
                        finally
                        {
                            CloseConnection();
                        }
                    }
                }
                finally
                {
                    DisposeScope();
                }
            }
        }

        internal sealed partial class SourceStatisticsGroupEnumerator
        {
            bool IEnumerator.MoveNext()
            {
                var finished = false;
                try
                {
                    switch (state)
                    {
                        case 0:
                            state = -1;
                            cancelToken.ThrowIfCancellationRequested();
                            scope = DbTransactions.Begin(nameof(SourceStatisticsGroupEnumerator), null);
                            state = -3;
                            connection = Sentinel487.gnd(owner, cancelToken);
                            state = -4;
                            rows = Sentinel516.gpj(Sentinel515.gph(connection, SourceDbStatisticsGroup.Sql, Array.Empty<KeyValuePair<string, object>>()));
                            state = -5;
                            break;
                        case 1:
                            state = -5;
                            break;
                        default:
                            finished = true;
                            return false;
                    }

                    if (rows.MoveNext())
                    {
                        cancelToken.ThrowIfCancellationRequested();
                        currentGroup = new SourceDbStatisticsGroup(rows.Current);
                        state = 1;
                        finished = true;
                        return true;
                    }

                    StatisticsEnumeratorStarter.gwz(this);
                    StatisticsEnumeratorCloser.gxb(this);
                    StatisticsEnumeratorDisposer.gxd(this);
                    finished = true;
                    return false;
                }
                finally
                {
                    if (!finished)
                    {
                        ((IDisposable)this).Dispose();
                    }
                }
            }

            SourceDbStatisticsGroup IEnumerator<SourceDbStatisticsGroup>.Current => currentGroup;

            object IEnumerator.Current => currentGroup;

            void IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }

            IEnumerator<SourceDbStatisticsGroup> IEnumerable<SourceDbStatisticsGroup>.GetEnumerator()
            {
                SourceStatisticsGroupEnumerator enumerator;
                if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId)
                {
                    state = 0;
                    enumerator = this;
                }
                else
                {
                    enumerator = new SourceStatisticsGroupEnumerator(0);
                    enumerator.owner = owner;
                }
                enumerator.cancelToken = CancelToken;
                return enumerator;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<SourceDbStatisticsGroup>)this).GetEnumerator();
            }

            /// <summary>Closes the rows.</summary>
            private static class StatisticsEnumeratorStarter
            {
                public static void gwz(SourceStatisticsGroupEnumerator e)
                {
                    e.state = -4;
                    e.rows?.Dispose();
                    e.rows = null;
                }
            }

            /// <summary>Closes the connection.</summary>
            private static class StatisticsEnumeratorCloser
            {
                public static void gxb(SourceStatisticsGroupEnumerator e)
                {
                    e.state = -3;
                    e.connection?.Dispose();
                    e.connection = null;
                }
            }

            /// <summary>Ends the scope.</summary>
            private static class StatisticsEnumeratorDisposer
            {
                public static void gxd(SourceStatisticsGroupEnumerator e)
                {
                    e.state = -1;
                    e.scope?.Dispose();
                    e.scope = null;
                }
            }
        }

        private static class Sentinel487
        {
            public static SqlCeConnection gnd(SourceDatabaseReader reader, CancellationToken cancellationToken) => reader.OpenConnection(cancellationToken);
        }

        private static class Sentinel515
        {
            public static IEnumerable<object[]> gph(SqlCeConnection connection, string sql, KeyValuePair<string, object>[] parameters) =>
                connection.ExecuteQuery(sql, parameters);
        }

        private static class Sentinel516
        {
            public static IEnumerator<object[]> gpj(IEnumerable<object[]> rows) => rows.GetEnumerator();
        }

        private static class Sentinel518
        {
            public static int gpn(object value) => Convert.ToInt32(value);
        }

        private static class Sentinel519
        {
            public static string gpp(object value, string defaultValue) => value?.ToString() ?? defaultValue;
        }

        private static class Sentinel549
        {
            public static int? grx(object value) => value == null ? (int?)null : Convert.ToInt32(value);
        }

        private static class Sentinel550
        {
            public static bool grz(object value) => Convert.ToBoolean(value);
        }

        private static class GroupFactory
        {
            public static SourceDbGroupStatisticsGroup gvl() => new SourceDbGroupStatisticsGroup();
        }

        private static class GroupNameWriter
        {
            public static void gvn(SourceDbGroupStatisticsGroup group, int value) => group.GroupStatisticsGroupId = value;
        }

        private static class GroupValueWriter
        {
            public static void gvp(SourceDbGroupStatisticsGroup group, int value) => group.GroupStatisticsId = value;
        }

        private static class GroupDateWriter
        {
            public static void gvr(SourceDbGroupStatisticsGroup group, int? value) => group.GroupId = value;
        }

        private static class GroupTimeWriter
        {
            public static void gvt(SourceDbGroupStatisticsGroup group, int? value) => group.FolderId = value;
        }

        private static class StatisticsFactory
        {
            public static SourceDbStatistics gwf() => new SourceDbStatistics();
        }

        private static class StatisticsNameWriter
        {
            public static void gwh(SourceDbStatistics statistics, int value) => statistics.StatisticsId = value;
        }

        private static class StatisticsValueWriter
        {
            public static void gwj(SourceDbStatistics statistics, string value) => statistics.Name = value;
        }

        private static class StatisticsDateWriter
        {
            public static void gwl(SourceDbStatistics statistics, int value) => statistics.Color = value;
        }

        private static class StatisticsTimeWriter
        {
            public static void gwn(SourceDbStatistics statistics, bool value) => statistics.IsVisible = value;
        }

        private static class StatisticsCountWriter
        {
            public static void gwp(SourceDbStatistics statistics, string value) => statistics.StatisticsType = value;
        }

        private static class StatisticsDurationWriter
        {
            public static void gwr(SourceDbStatistics statistics, int value) => statistics.StatisticsGroupId = value;
        }

        private static class StatisticsTextWriter
        {
            public static void gwt(SourceDbStatistics statistics, int? value) => statistics.TimelineId = value;
        }
    }
}
