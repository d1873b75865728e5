using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ManicTime.Client.Win.Migrator;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Tests.P004
{
    public class MainTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "p004-main-" + Guid.NewGuid().ToString("N"));

        public MainTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>The program as it starts: Main parses, runs the command, returns the exit code.</summary>
        private static int RunProgram(params string[] args) =>
            (int)typeof(MigratorModule).Assembly.GetType("Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { args });

        private static string[] Tables(string path)
        {
            using (var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString()))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name";
                var names = new List<string>();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        names.Add(reader.GetString(0));
                return names.ToArray();
            }
        }

        [Fact]
        public void MigrateCopiesSourceAndCreatesTargetSchemaThenStopsAtHiddenValue()
        {
            var databases = Directory.CreateDirectory(Path.Combine(folder, "db")).FullName;
            var work = Path.Combine(folder, "work");
            var source = Path.Combine(databases, "ManicTime.sdf");
            using (var connection = new SqliteConnection($"Data Source={source};Pooling=False"))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = "CREATE TABLE [Settings] ([ItemKey] nvarchar(100) PRIMARY KEY, [Value] ntext)";
                command.ExecuteNonQuery();
            }

            // The source stays open for writing elsewhere, as the tracker holds it; the copy only reads it.
            // The migration service itself is built from hidden values: the run stops there, exit 1.
            using (new FileStream(source, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                Assert.Equal(1, RunProgram("migrate", "-d", databases, "-w", work));

            var copy = Assert.Single(Directory.GetFiles(work, "ManicTime_*.sdf.tmp"));
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(copy));
            var target = Assert.Single(Directory.GetFiles(work, "ManicTimeCore_*.db.tmp"));
            Assert.Contains("Document", Tables(target));
            Assert.Contains("Sequence", Tables(target));
            Assert.True(File.Exists(source));
            Assert.False(File.Exists(Path.Combine(databases, "ManicTimeCore.db")));
        }

        [Fact]
        public void MigrateMissingSourceFailsBeforeStorageStarts()
        {
            var work = Path.Combine(folder, "work");

            Assert.Equal(1, RunProgram("migrate", "-d", folder, "-s", "Missing.sdf", "-w", work));

            Assert.False(Directory.Exists(work));
        }

        [Theory]
        [InlineData(0, "--help")]
        [InlineData(0, "--version")]
        [InlineData(0, "migrate", "--help")]
        [InlineData(1, "export")]
        [InlineData(1, "migrate", "--unknown")]
        [InlineData(1)]
        public void BadArgumentsExitCode(int expected, params string[] args)
        {
            Assert.Equal(expected, RunProgram(args));
        }
    }
}
