// Stand-in for SQL Server Compact's System.Data.SqlServerCe (not served here): only the members the
// migrator calls. The database is a SQLite file holding the old tables (declared with SQL Server
// Compact column types); the connection hands on to Microsoft.Data.Sqlite. A protected database keeps
// its password in the one-row table [__SqlCePassword]([Password] nvarchar), which Open compares with
// the Password of the connection string, as SQL Server Compact refuses a wrong one.
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private readonly SqliteConnection inner = new SqliteConnection();
        private string connectionString;

        public SqlCeConnection(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public override string ConnectionString
        {
            get => connectionString;
            set => connectionString = value;
        }

        public override string Database => string.Empty;
        public override string DataSource => inner.DataSource;
        public override string ServerVersion => inner.ServerVersion;
        public override ConnectionState State => inner.State;

        public override void Open()
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var path = builder.TryGetValue("Data Source", out var source) ? (string)source : null;
            var password = builder.TryGetValue("Password", out var given) ? (string)given : string.Empty;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new SqlCeException($"The database file cannot be found. Check the path to the database. [ Data Source = {path} ]");
            inner.ConnectionString = new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadWrite, Pooling = false }.ToString();
            inner.Open();
            using (var command = inner.CreateCommand())
            {
                command.CommandText = "SELECT count(1) FROM sqlite_master WHERE type = 'table' AND name = '__SqlCePassword'";
                var stored = string.Empty;
                if (Convert.ToInt32(command.ExecuteScalar()) > 0)
                {
                    command.CommandText = "SELECT [Password] FROM [__SqlCePassword]";
                    stored = command.ExecuteScalar() as string ?? string.Empty;
                }
                if (!string.Equals(stored, password, StringComparison.Ordinal))
                {
                    inner.Close();
                    throw new SqlCeException("The specified password does not match the database password.");
                }
            }
        }

        public override void Close() => inner.Close();

        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => inner.BeginTransaction(isolationLevel);

        protected override DbCommand CreateDbCommand() => new SqlCeCommand { Connection = inner };

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>SQL Server Compact's dialect where SQLite differs: the [dbo]. schema and N'' literals.</summary>
        private sealed class SqlCeCommand : SqliteCommand
        {
            public override string CommandText
            {
                get => base.CommandText;
                set => base.CommandText = value == null ? null : Regex.Replace(value.Replace("[dbo].", string.Empty), @"\bN'", "'");
            }
        }
    }

    public sealed class SqlCeException : DbException
    {
        public SqlCeException(string message) : base(message)
        {
        }
    }
}
