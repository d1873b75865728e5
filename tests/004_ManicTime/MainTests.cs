using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Finkit.ManicTime.Shared.StartupServices;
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

            // The migration service itself is built from hidden values: the run stops there, exit 1.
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

        [Fact]
        public async Task ControllerStartsInOrderStopsAtFailStopsStartedInReverse()
        {
            var log = new List<string>();
            var builder = new ContainerBuilder();
            builder.RegisterInstance(log);
            builder.RegisterType<StartupServiceRegistry>().As<IStartupServiceRegistry>().SingleInstance();
            builder.RegisterType<StartupServiceController>().SingleInstance();
            using (var container = builder.Build())
            {
                container.Resolve<IStartupServiceRegistry>().Add<First>().Add<Second>().Add<Third>();
                var controller = container.Resolve<StartupServiceController>();

                Assert.Equal(StartupServiceStartResult.Fail, await controller.StartAsync(CancellationToken.None));
                await controller.StopAsync(TimeSpan.FromSeconds(5), CancellationToken.None);
            }

            Assert.Equal(new[] { "new First", "start First", "new Second", "start Second", "stop Second", "stop First" }, log);
        }

        public abstract class LoggingService : IStartupService
        {
            private readonly List<string> log;
            private readonly StartupServiceStartResult result;

            protected LoggingService(List<string> log, StartupServiceStartResult result)
            {
                this.log = log;
                this.result = result;
                log.Add("new " + GetType().Name);
            }

            public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
            {
                log.Add("start " + GetType().Name);
                return Task.FromResult(result);
            }

            public Task StopAsync(CancellationToken cancellationToken)
            {
                log.Add("stop " + GetType().Name);
                return Task.FromResult(true);
            }
        }

        public class First : LoggingService
        {
            public First(List<string> log) : base(log, StartupServiceStartResult.Finished) { }
        }

        public class Second : LoggingService
        {
            public Second(List<string> log) : base(log, StartupServiceStartResult.Fail) { }
        }

        public class Third : LoggingService
        {
            public Third(List<string> log) : base(log, StartupServiceStartResult.Success) { }
        }
    }
}
