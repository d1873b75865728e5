using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Tests.P004
{
    public class SourceTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "p004-source-" + Guid.NewGuid().ToString("N"));
        private readonly string source;

        /// <summary>Each test gets the sample source database that stubs/ ships (password "secret").</summary>
        public SourceTests()
        {
            Directory.CreateDirectory(folder);
            source = Path.Combine(folder, "ManicTime.sdf");
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
            Execute(File.ReadAllText(Path.Combine(dir.FullName, "stubs", "System.Data.SqlServerCe", "sample", "ManicTime.sql")));
        }

        public void Dispose() => Directory.Delete(folder, true);

        private void Execute(string sql)
        {
            using (var connection = new SqliteConnection($"Data Source={source};Pooling=False"))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        private static int RunProgram(params string[] args) =>
            (int)typeof(SourceDatabaseReader).Assembly.GetType("Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { args });

        [Fact]
        public void InfoPrintsStorageSettingsAndEachTimelineWithItsActivitiesAndFailsOnAWrongPassword()
        {
            var output = new StringWriter();
            var error = new StringWriter();
            var (oldOut, oldError) = (Console.Out, Console.Error);
            Console.SetOut(output);
            Console.SetError(error);
            try
            {
                Assert.Equal(0, RunProgram("info", "-s", source, "-p", "secret"));
                Assert.Equal(1, RunProgram("info", "-s", source, "-p", "wrong"));
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
            }

            Assert.Contains("DatabaseId=6f1c2a", output.ToString());
            Assert.Contains("1 Applications (ManicTime/Applications): 3 activities", output.ToString());
            Assert.Contains("2 Tags (ManicTime/Tags): 2 activities", output.ToString());
            Assert.Contains("password does not match", error.ToString());
        }

        [Fact]
        public void AssertPasswordOpensOnlyWithTheDatabasePasswordAndNotAMissingFile()
        {
            new SourceDatabaseReader(source, "secret").AssertPassword(CancellationToken.None);

            Assert.Throws<SqlCeException>(() => new SourceDatabaseReader(source, "Secret").AssertPassword(CancellationToken.None));
            Assert.Throws<SqlCeException>(() => new SourceDatabaseReader(source, "").AssertPassword(CancellationToken.None));
            var missing = Assert.Throws<SqlCeException>(() =>
                new SourceDatabaseReader(Path.Combine(folder, "Missing.sdf"), "secret").AssertPassword(CancellationToken.None));
            Assert.Contains("cannot be found", missing.Message);
        }

        [Fact]
        public void GetActivitiesGivesEachActivityItsOwnTagsWhateverOrderTheTagRowsAreStoredIn()
        {
            // Timeline 3: activities in StartTime order 8, 6, then 7 and 9 together; 6 has no tags.
            Execute(@"INSERT INTO [Timeline] VALUES (3, 'ManicTime/Tags', 'More tags', 3, NULL, NULL, NULL, 0, NULL);
                INSERT INTO [Activity] VALUES (9, 3, '2024-03-05 10:00:00', '2024-03-05 10:30:00', 'd', NULL, NULL, NULL, NULL);
                INSERT INTO [Activity] VALUES (6, 3, '2024-03-05 09:30:00', '2024-03-05 09:45:00', 'b', NULL, NULL, NULL, NULL);
                INSERT INTO [Activity] VALUES (8, 3, '2024-03-05 09:00:00', '2024-03-05 09:30:00', 'a', NULL, NULL, NULL, 2);
                INSERT INTO [Activity] VALUES (7, 3, '2024-03-05 10:00:00', '2024-03-05 11:00:00', 'c', NULL, NULL, NULL, NULL);
                INSERT INTO [ActivityTag] VALUES (9, 'd');
                INSERT INTO [ActivityTag] VALUES (8, 'a1');
                INSERT INTO [ActivityTag] VALUES (7, 'c');
                INSERT INTO [ActivityTag] VALUES (8, 'a2');");

            var activities = new SourceDatabaseReader(source, "secret").GetActivities(3, CancellationToken.None).ToArray();

            Assert.Equal(new[] { 8, 6, 7, 9 }, activities.Select(x => x.ActivityId));
            Assert.Equal(new[] { "a1", "a2" }, activities[0].Tags);
            Assert.Empty(activities[1].Tags);
            Assert.Equal(new[] { "c" }, activities[2].Tags);
            Assert.Equal(new[] { "d" }, activities[3].Tags);
            Assert.Equal("Tag", activities[0].ActivityType.Name);
            Assert.Equal(new DateTimeOffset(2024, 3, 5, 9, 0, 0, TimeSpan.Zero), activities[0].StartTime);
        }

        [Fact]
        public void GetSourceTimelineSharesReadsTheShareRows()
        {
            Execute(@"CREATE TABLE [TimelineShare] ([ServerSyncGuid] nvarchar(40), [DocumentGuid] nvarchar(40), [Id] int, [Username] nvarchar(100), [Password] nvarchar(100));
                INSERT INTO [TimelineShare] VALUES ('s1', 'd1', 1, 'alex', NULL);");

            var share = Assert.Single(new SourceDatabaseReader(source, "secret").GetSourceTimelineShares(CancellationToken.None));

            Assert.Equal(("s1", "d1", 1, "alex", (string)null), (share.ServerSyncGuid, share.DocumentGuid, share.Id, share.User, share.Pass));
        }
    }
}
