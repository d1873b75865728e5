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
    /// nullable-int conversion their MoveNext calls.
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
                            connection = owner.OpenConnection(cancelToken);
                            state = -4;
                            rows = connection.ExecuteQuery(SourceDbStatisticsGroup.Sql, Array.Empty<KeyValuePair<string, object>>()).GetEnumerator();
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

                    CloseRows();
                    CloseConnection();
                    DisposeScope();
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
            private void CloseRows()
            {
                state = -4;
                rows?.Dispose();
                rows = null;
            }

            /// <summary>Closes the connection.</summary>
            private void CloseConnection()
            {
                state = -3;
                connection?.Dispose();
                connection = null;
            }

            /// <summary>Ends the scope.</summary>
            private void DisposeScope()
            {
                state = -1;
                scope?.Dispose();
                scope = null;
            }
        }

        private static int? ToNullableInt32(object value) => value == null ? (int?)null : Convert.ToInt32(value);
    }
}
