/*
 * Streams rows of statistics tables from a SQL Server Compact source database as objects built
 * lazily, one row per MoveNext. Each class is both the sequence and its enumerator. GetEnumerator
 * hands out the instance itself or a fresh copy. The first MoveNext begins a DbTransactions scope,
 * opens a connection through the owning SourceDatabaseReader and runs a query whose text comes
 * from ResourceStrings. Each later call converts the next row. An integer state records which of
 * scope, connection and row cursor are held, so reaching the end, an exception or an early Dispose
 * releases just those, innermost first.
 */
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
            /// Advances to the next group row, setting up the query on the first call. The whole
            /// body sits in a try whose finally calls Dispose unless a normal return set finished,
            /// so a failure at any step releases whatever the state says is held.
            /// </summary>
            bool IEnumerator.MoveNext()
            {
                // Stays false only when an exception escapes the switch or the row read, which is
                // the signal for the finally block to clean up.
                var finished = false;
                try
                {
                    switch (state)
                    {
                        case 0:
                            // Set to -1 before anything is acquired, so a cancellation thrown on
                            // the next line leaves nothing to release and the sequence is simply
                            // over.
                            state = -1;
                            cancelToken.ThrowIfCancellationRequested();
                            var sql = ResourceStrings.GetString(31524);
                            disposable = DbTransactions.Begin(ResourceStrings.GetString(31563), null);
                            // From here on the state tracks what is open: -3 means the scope is
                            // held, -4 adds the connection, and -5 adds the row cursor. For
                            // example, if ExecuteQuery throws, the state is still -4 and Dispose
                            // closes the connection and then the scope.
                            state = -3;
                            connection = Reader.OpenConnection(cancelToken);
                            state = -4;
                            rows = connection.ExecuteQuery(sql, Array.Empty<KeyValuePair<string, object>>()).GetEnumerator();
                            state = -5;
                            break;
                        // State 1 means a row was handed out and the caller came back for the next
                        // one; resetting to -5 marks the cursor as active again.
                        case 1:
                            state = -5;
                            break;
                        // Covers -1, which is after completion, a failure or Dispose, and -2,
                        // which is a sequence never obtained through GetEnumerator. Both just
                        // report no more items.
                        default:
                            finished = true;
                            return false;
                    }

                    if (rows.MoveNext())
                    {
                        var row = rows.Current;
                        // Cancellation is checked once per row after the cursor moves, so a
                        // cancelled migration stops before building the next object, and the
                        // finally block releases the open resources.
                        cancelToken.ThrowIfCancellationRequested();
                        var group = new SourceDbGroupStatisticsGroup();
                        // Column positions come from ConstantTable. Ids are converted with
                        // Convert.ToInt32, while group and folder go through ToNullableInt32.
                        group.GroupStatisticsGroupId = Convert.ToInt32(row[ConstantTable.GetInt(0)]);
                        group.GroupStatisticsId = Convert.ToInt32(row[ConstantTable.GetInt(4)]);
                        group.GroupId = ToNullableInt32(row[ConstantTable.GetInt(3)]);
                        group.FolderId = ToNullableInt32(row[ConstantTable.GetInt(6)]);
                        current = group;
                        // Parks the machine in state 1 with the row in current. finished is set so
                        // the finally block keeps the connection open for the next call.
                        state = 1;
                        finished = true;
                        return true;
                    }

                    // The rows are exhausted, so resources are released innermost first: cursor,
                    // connection, then scope. Each helper steps the state outward, ending at -1,
                    // so a later Dispose does nothing and further MoveNext calls return false.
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

            /// <summary>
            /// The scope is the outermost resource. Setting state to -1 first marks everything as
            /// released even if the scope's own Dispose throws.
            /// </summary>
            private void DisposeScope()
            {
                state = -1;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

            /// <summary>
            /// Drops the state to -3, meaning only the scope remains, before disposing the
            /// connection.
            /// </summary>
            private void CloseConnection()
            {
                state = -3;
                if (connection != null)
                {
                    connection.Dispose();
                }
            }

            /// <summary>
            /// Drops the state to -4, meaning scope and connection remain, before disposing the
            /// cursor.
            /// </summary>
            private void CloseRows()
            {
                state = -4;
                if (rows != null)
                {
                    rows.Dispose();
                }
            }

            /// <summary>
            /// Returns the row from the last successful MoveNext; it is the default value before
            /// the first one.
            /// </summary>
            SourceDbGroupStatisticsGroup IEnumerator<SourceDbGroupStatisticsGroup>.Current
            {
                [DebuggerHidden]
                get
                {
                    return current;
                }
            }

            /// <summary>
            /// Restarting is not possible; a new pass has to call GetEnumerator again, which yields
            /// a fresh instance once this one has started.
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
                    return current;
                }
            }

            [DebuggerHidden]
            IEnumerator<SourceDbGroupStatisticsGroup> IEnumerable<SourceDbGroupStatisticsGroup>.GetEnumerator()
            {
                GroupStatisticsGroupEnumerator enumerator;
                // The instance can serve as its own enumerator only once, while its state is still
                // -2, and only on the thread that created it. Any other call gets a new instance
                // starting at state 0 that shares the same reader.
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
                // The token set on the sequence's public CancelToken is copied into the
                // enumerator's private field that MoveNext checks; changing CancelToken later does
                // not reach an enumerator already handed out.
                enumerator.cancelToken = CancelToken;
                return enumerator;
            }

            /// <summary>
            /// The non-generic path returns the same enumerator as the generic one.
            /// </summary>
            [DebuggerHidden]
            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<SourceDbGroupStatisticsGroup>)this).GetEnumerator();
            }
        }

        /// <summary>
        /// Yields one SourceDbStatistics per row of the statistics query, using the same state
        /// machine as the group enumerator.
        /// </summary>
        internal sealed class SourceStatisticsEnumerator : IEnumerable<SourceDbStatistics>, IEnumerable, IEnumerator<SourceDbStatistics>, IDisposable, IEnumerator
        {
            /// <summary>
            /// -2 means a sequence that has not yet been enumerated, 0 means ready to start, 1
            /// means suspended after a row, -1 means done, and -3 to -5 mean running with more
            /// resources held.
            /// </summary>
            private int state;
            private SourceDbStatistics currentStatistics;
            private int initialThreadId;
            /// <summary>
            /// The reader used to open the connection; GetEnumerator copies it to new instances.
            /// </summary>
            public SourceDatabaseReader owner;
            private CancellationToken cancelToken;
            public CancellationToken CancelToken;
            private IDisposable scope;
            private SqlCeConnection connection;
            private IEnumerator<object[]> rows;

            /// <summary>
            /// The caller picks the starting state: 0 for a direct enumerator, or a value that
            /// GetEnumerator treats as reusable. The creating thread is recorded for that reuse
            /// check.
            /// </summary>
            [DebuggerHidden]
            public SourceStatisticsEnumerator(int state)
            {
                this.state = state;
                initialThreadId = Environment.CurrentManagedThreadId;
            }

            /// <summary>
            /// Releases only what the current state says is held. The nested try/finally blocks
            /// make sure that the connection is still closed if closing the cursor throws, and the
            /// scope is still disposed if either of those throws.
            /// </summary>
            [DebuggerHidden]
            void IDisposable.Dispose()
            {
                var currentState = state;
                // Any other state holds nothing: not started, already finished, or -1 after
                // cleanup. So disposing twice, or before the first MoveNext, is a no-op.
                if (currentState != -5 && currentState != -4 && currentState != -3 && currentState != 1)
                {
                    return;
                }
                try
                {
                    // -4 has no cursor yet, so only the connection and the scope are closed.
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
            /// Works like the group enumerator's MoveNext, but the query and the transaction name
            /// differ, and each row maps to a SourceDbStatistics.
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
                            var sql = ResourceStrings.GetString(31705);
                            scope = DbTransactions.Begin(ResourceStrings.GetString(31686), null);
                            state = -3;
                            connection = owner.OpenConnection(cancelToken);
                            state = -4;
                            // The query takes no parameters; the empty array is passed to satisfy
                            // ExecuteQuery.
                            rows = connection.ExecuteQuery(sql, Array.Empty<KeyValuePair<string, object>>()).GetEnumerator();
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
                        // Checked after the cursor has moved, so cancelling also releases the
                        // cursor, connection and scope through the finally block below.
                        cancelToken.ThrowIfCancellationRequested();
                        var statistics = new SourceDbStatistics();
                        statistics.StatisticsId = Convert.ToInt32(row[ConstantTable.GetInt(0)]);
                        // Some columns are read as strings (null stays null), others as int, bool or
                        // nullable int. Keep each column index paired with its converter
                        // when changing the query.
                        statistics.Name = row[ConstantTable.GetInt(4)]?.ToString();
                        // Color, IsVisible and StatisticsGroupId go through Convert rather than
                        // ToNullableInt32.
                        statistics.Color = Convert.ToInt32(row[ConstantTable.GetInt(3)]);
                        statistics.IsVisible = Convert.ToBoolean(row[ConstantTable.GetInt(6)]);
                        statistics.StatisticsType = row[ConstantTable.GetInt(15)]?.ToString();
                        statistics.StatisticsGroupId = Convert.ToInt32(row[ConstantTable.GetInt(14)]);
                        statistics.TimelineId = ToNullableInt32(row[ConstantTable.GetInt(16)]);
                        currentStatistics = statistics;
                        state = 1;
                        finished = true;
                        return true;
                    }

                    // Normal end of data: the resources close innermost first, and the state
                    // finishes at -1.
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
                    // Any exception, including a cancellation, ends the enumeration and releases
                    // resources according to the state at the moment of the throw.
                    if (!finished)
                    {
                        ((IDisposable)this).Dispose();
                    }
                }
            }

            /// <summary>
            /// Outermost step of cleanup; the state is -1 before the scope is disposed, so nothing
            /// runs twice.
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
                // Returns this same object only for the first enumeration on the creating thread;
                // otherwise it builds a separate enumerator so that two enumerations do not share
                // state.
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
                // The enumerator checks its private copy of the token, not the public field.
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
            /// <summary>
            /// Uses the same encoding as the other enumerators: -2 not enumerated, 0 ready, 1
            /// suspended after a row, -1 done, and -3, -4, -5 for scope, connection and cursor
            /// held.
            /// </summary>
            private int state;
            private SourceDbStatisticsGroup currentGroup;
            private int initialThreadId;
            public SourceDatabaseReader owner;
            private CancellationToken cancelToken;
            public CancellationToken CancelToken;
            private IDisposable scope;
            private SqlCeConnection connection;
            private IEnumerator<object[]> rows;

            /// <summary>
            /// Records the starting state and the creating thread for the GetEnumerator reuse
            /// check.
            /// </summary>
            [DebuggerHidden]
            public SourceStatisticsGroupEnumerator(int state)
            {
                this.state = state;
                initialThreadId = Environment.CurrentManagedThreadId;
            }

            /// <summary>
            /// Cleans up according to the state, cursor first, then connection, then scope. The
            /// finally blocks keep each outer resource released even if an inner Dispose throws.
            /// </summary>
            [DebuggerHidden]
            void IDisposable.Dispose()
            {
                var currentState = state;
                // States outside -5, -4, -3 and 1 hold nothing, so Dispose returns at once.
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
    }
}
