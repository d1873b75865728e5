using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Threading;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        internal sealed partial class GroupStatisticsGroupEnumerator : IEnumerable<SourceDbGroupStatisticsGroup>, IEnumerable, IEnumerator<SourceDbGroupStatisticsGroup>, IDisposable, IEnumerator
        {
            /// <summary>
            /// Same state machine as SourceStatisticsEnumerator. Each row produces one
            /// SourceDbGroupStatisticsGroup built from four columns.
            /// </summary>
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
                            var sql = ResourceStrings.GetString(31524);
                            disposable = DbTransactions.duk(ResourceStrings.GetString(31563), null);
                            state = -3;
                            connection = Sentinel487.gnd(Reader, cancelToken);
                            state = -4;
                            rows = Sentinel516.gpj(Sentinel515.gph(connection, sql, Array.Empty<KeyValuePair<string, object>>()));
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
                        var row = rows.Current;
                        cancelToken.ThrowIfCancellationRequested();
                        var group = GroupFactory.gvl();
                        GroupNameWriter.gvn(group, Sentinel518.gpn(row[ConstantTable.GetInt(0)]));
                        GroupValueWriter.gvp(group, Sentinel518.gpn(row[ConstantTable.GetInt(4)]));
                        GroupDateWriter.gvr(group, Sentinel549.grx(row[ConstantTable.GetInt(3)]));
                        GroupTimeWriter.gvt(group, Sentinel549.grx(row[ConstantTable.GetInt(6)]));
                        current = group;
                        state = 1;
                        finished = true;
                        return true;
                    }

                    CloseRows();
                    rows = null;
                    CloseConnection();
                    connection = null;
                    DisposeScope();
                    disposable = null;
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

            private void DisposeScope()
            {
                state = -1;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

            private void CloseConnection()
            {
                state = -3;
                if (connection != null)
                {
                    connection.Dispose();
                }
            }

            private void CloseRows()
            {
                state = -4;
                if (rows != null)
                {
                    rows.Dispose();
                }
            }

            SourceDbGroupStatisticsGroup IEnumerator<SourceDbGroupStatisticsGroup>.Current
            {
                [DebuggerHidden]
                get
                {
                    return current;
                }
            }

            [DebuggerHidden]
            void IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }

            object IEnumerator.Current
            {
                [DebuggerHidden]
                get
                {
                    return current;
                }
            }

            [DebuggerHidden]
            IEnumerator<SourceDbGroupStatisticsGroup> IEnumerable<SourceDbGroupStatisticsGroup>.GetEnumerator()
            {
                GroupStatisticsGroupEnumerator enumerator;
                // Reused on its own creating thread only when still in state -2. Otherwise a new
                // instance gets its own connection.
                if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId)
                {
                    state = 0;
                    enumerator = this;
                }
                else
                {
                    enumerator = new GroupStatisticsGroupEnumerator(0);
                    enumerator.Reader = Reader;
                }
                enumerator.cancelToken = CancelToken;
                return enumerator;
            }

            [DebuggerHidden]
            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<SourceDbGroupStatisticsGroup>)this).GetEnumerator();
            }
        }

        /// <summary>
        /// Yields one SourceDbStatistics per row of the source query. It opens the transaction
        /// scope, connection and row reader lazily on the first MoveNext and keeps them open only
        /// while enumeration is in progress.
        /// </summary>
        internal sealed class SourceStatisticsEnumerator : IEnumerable<SourceDbStatistics>, IEnumerable, IEnumerator<SourceDbStatistics>, IDisposable, IEnumerator
        {
            private int state;
            private SourceDbStatistics currentStatistics;
            private int initialThreadId;
            public SourceDatabaseReader owner;
            private CancellationToken cancelToken;
            public CancellationToken CancelToken;
            private IDisposable scope;
            private SqlCeConnection connection;
            private IEnumerator<object[]> rows;

            [DebuggerHidden]
            public SourceStatisticsEnumerator(int state)
            {
                this.state = state;
                initialThreadId = Environment.CurrentManagedThreadId;
            }

            [DebuggerHidden]
            void IDisposable.Dispose()
            {
                var currentState = state;
                // Only states with open resources need work. 0, -1 and -2 return at once, which
                // makes a second Dispose, or Dispose after the end, do nothing.
                if (currentState != -5 && currentState != -4 && currentState != -3 && currentState != 1)
                {
                    return;
                }
                try
                {
                    // Nested try/finally blocks unwind in reverse order of opening. A throw while
                    // closing the rows still closes the connection, and a throw there still
                    // disposes the scope.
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

            /// <summary>
            /// Iterator state machine. 0 is a fresh enumerator, -2 an enumerable not yet
            /// enumerated, -1 running or finished, and -3, -4 and -5 mean the scope, connection and
            /// row reader are open in turn. 1 means a row has been yielded and the enumerator is
            /// suspended.
            /// </summary>
            bool IEnumerator.MoveNext()
            {
                var finished = false;
                try
                {
                    switch (state)
                    {
                        case 0:
                            // Set -1 before anything can throw, so a cancellation here leaves
                            // Dispose with nothing to release.
                            state = -1;
                            cancelToken.ThrowIfCancellationRequested();
                            var sql = ResourceStrings.GetString(31705);
                            scope = DbTransactions.duk(ResourceStrings.GetString(31686), null);
                            // Each state value is stored only after its resource has been
                            // assigned. If the next step throws, Dispose releases exactly the
                            // resources opened so far.
                            state = -3;
                            connection = Sentinel487.gnd(owner, cancelToken);
                            state = -4;
                            rows = Sentinel516.gpj(Sentinel515.gph(connection, sql, Array.Empty<KeyValuePair<string, object>>()));
                            state = -5;
                            break;
                        // Resuming after a yielded row: step back to the "rows open" state while
                        // reading. A throw during the read still closes the rows, connection and
                        // scope.
                        case 1:
                            state = -5;
                            break;
                        default:
                            finished = true;
                            return false;
                    }

                    // An empty result set goes straight to cleanup and returns false, so no record
                    // is produced.
                    if (rows.MoveNext())
                    {
                        var row = rows.Current;
                        // Cancellation is checked per row as well as at start, so a long read
                        // stops between rows rather than only before the query.
                        cancelToken.ThrowIfCancellationRequested();
                        var statistics = StatisticsFactory.gwf();
                        StatisticsNameWriter.gwh(statistics, Sentinel518.gpn(row[ConstantTable.GetInt(0)]));
                        // Some columns pass through gpp with a null second argument, while others
                        // use gpn, grz or grx. Keep each column index paired with its converter
                        // when changing the query.
                        StatisticsValueWriter.gwj(statistics, Sentinel519.gpp(row[ConstantTable.GetInt(4)], null));
                        StatisticsDateWriter.gwl(statistics, Sentinel518.gpn(row[ConstantTable.GetInt(3)]));
                        StatisticsTimeWriter.gwn(statistics, Sentinel550.grz(row[ConstantTable.GetInt(6)]));
                        StatisticsCountWriter.gwp(statistics, Sentinel519.gpp(row[ConstantTable.GetInt(15)], null));
                        StatisticsDurationWriter.gwr(statistics, Sentinel518.gpn(row[ConstantTable.GetInt(14)]));
                        StatisticsTextWriter.gwt(statistics, Sentinel549.grx(row[ConstantTable.GetInt(16)]));
                        currentStatistics = statistics;
                        state = 1;
                        finished = true;
                        return true;
                    }

                    // All rows have been read. Release in reverse order of opening, and null each
                    // field so a later Dispose finds nothing to release twice.
                    CloseRows();
                    rows = null;
                    CloseConnection();
                    connection = null;
                    DisposeScope();
                    scope = null;
                    finished = true;
                    return false;
                }
                finally
                {
                    // 'finished' stays false only when an exception escapes, such as a
                    // cancellation or a failed open or read. Dispose then releases whatever the
                    // current state says is open, so an error leaves no connection or reader
                    // behind.
                    if (!finished)
                    {
                        ((IDisposable)this).Dispose();
                    }
                }
            }

            /// <summary>
            /// Each close helper first moves the state to the level below. If the Dispose call
            /// throws, a later Dispose will not try the same resource again.
            /// </summary>
            private void DisposeScope()
            {
                state = -1;
                if (scope != null)
                {
                    scope.Dispose();
                }
            }

            private void CloseConnection()
            {
                state = -3;
                if (connection != null)
                {
                    connection.Dispose();
                }
            }

            private void CloseRows()
            {
                state = -4;
                if (rows != null)
                {
                    rows.Dispose();
                }
            }

            SourceDbStatistics IEnumerator<SourceDbStatistics>.Current
            {
                [DebuggerHidden]
                get
                {
                    return currentStatistics;
                }
            }

            /// <summary>
            /// The query cannot be rewound. To read again, call GetEnumerator for a new enumerator.
            /// </summary>
            [DebuggerHidden]
            void IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }

            object IEnumerator.Current
            {
                [DebuggerHidden]
                get
                {
                    return currentStatistics;
                }
            }

            [DebuggerHidden]
            IEnumerator<SourceDbStatistics> IEnumerable<SourceDbStatistics>.GetEnumerator()
            {
                SourceStatisticsEnumerator enumerator;
                // The enumerable reuses itself as the enumerator only the first time, and only on
                // the thread that created it. Any other call gets a new instance in state 0, so
                // two loops over the same sequence never share a connection or a row position.
                if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId)
                {
                    state = 0;
                    enumerator = this;
                }
                else
                {
                    enumerator = new SourceStatisticsEnumerator(0);
                    enumerator.owner = owner;
                }
                // The public CancelToken is copied into the private token when enumeration starts.
                // Setting CancelToken after GetEnumerator has no effect on that enumerator.
                enumerator.cancelToken = CancelToken;
                return enumerator;
            }

            [DebuggerHidden]
            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<SourceDbStatistics>)this).GetEnumerator();
            }
        }

        internal sealed partial class SourceStatisticsGroupEnumerator : IEnumerable<SourceDbStatisticsGroup>, IEnumerable, IEnumerator<SourceDbStatisticsGroup>, IDisposable, IEnumerator
        {
            private int state;
            private SourceDbStatisticsGroup currentGroup;
            private int initialThreadId;
            public SourceDatabaseReader owner;
            private CancellationToken cancelToken;
            public CancellationToken CancelToken;
            private IDisposable scope;
            private SqlCeConnection connection;
            private IEnumerator<object[]> rows;

            [DebuggerHidden]
            public SourceStatisticsGroupEnumerator(int state)
            {
                this.state = state;
                initialThreadId = Environment.CurrentManagedThreadId;
            }

            /// <summary>
            /// Same reverse-order release as SourceStatisticsEnumerator.Dispose. States 0, -1 and
            /// -2 return without doing anything.
            /// </summary>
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
                                StatisticsEnumeratorStarter.gwz(this);
                            }
                        }
                        finally
                        {
                            StatisticsEnumeratorCloser.gxb(this);
                        }
                    }
                }
                finally
                {
                    StatisticsEnumeratorDisposer.gxd(this);
                }
            }
        }
    }
}
