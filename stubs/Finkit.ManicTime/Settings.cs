// Stand-in for the maker's settings and app configuration (Finkit.ManicTime.AppConfig,
// Finkit.ManicTime.Shared.AppSettings) and small shared helpers: only the members the migrator calls,
// kept in memory for the run.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Finkit.ManicTime.AppConfig;
using Finkit.ManicTime.Shared.AppSettings;

namespace Finkit.ManicTime.AppConfig
{
    /// <summary>The application's folders.</summary>
    public class AppConfig
    {
        public string DatabaseDirectory { get; set; }
        public string WorkingDirectory { get; set; }
    }

    public static class AppConfigProvider
    {
        public static AppConfig Current { get; private set; } = new AppConfig();

        /// <summary>The migrator's defaults: the database in the current folder, the work beside it.</summary>
        public static void ConfigureForMigration()
        {
            var directory = Environment.CurrentDirectory;
            Current = new AppConfig { DatabaseDirectory = directory, WorkingDirectory = Path.Combine(directory, "MigrationWork") };
        }
    }
}

namespace Finkit.ManicTime.Shared.AppSettings
{
    public static class ConfigurationKeys
    {
        public const string SourceDatabasePath = "SourceDatabasePath";
        public const string SourceDatabasePassword = "SourceDatabasePassword";
        public const string StorageProvider = "StorageProvider";
        public const string StorageConnectionString = "StorageConnectionString";
        public const string DatabaseDirectory = "DatabaseDirectory";
        public const string WorkingDirectory = "WorkingDirectory";
    }

    /// <summary>The global settings of the run: named values, read through snapshots.</summary>
    public class GlobalAppSettings
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly object locker = new object();

        public GlobalAppSettingsSnapshot GetSnapshot()
        {
            lock (locker)
                return new GlobalAppSettingsSnapshot(new Dictionary<string, object>(values));
        }

        public Task<GlobalAppSettingsUpdater> BeginUpdateAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(new GlobalAppSettingsUpdater(this));
        }

        internal void Save(Dictionary<string, object> changes)
        {
            lock (locker)
                foreach (var change in changes)
                    values[change.Key] = change.Value;
        }
    }

    /// <summary>Collects values; only SaveAsync makes them visible to later snapshots.</summary>
    public class GlobalAppSettingsUpdater : IDisposable
    {
        private readonly GlobalAppSettings settings;
        private readonly Dictionary<string, object> changes = new Dictionary<string, object>();

        public GlobalAppSettingsUpdater(GlobalAppSettings settings)
        {
            this.settings = settings;
        }

        public void Set(string key, object value) => changes[key] = value;

        public Task SaveAsync(CancellationToken cancellationToken)
        {
            settings.Save(changes);
            return Task.FromResult(true);
        }

        public void Dispose()
        {
        }
    }

    public partial class GlobalAppSettingsSnapshot
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public GlobalAppSettingsSnapshot(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public object GetValue(string key) => values.TryGetValue(key, out var value) ? value : null;

        public string DatabaseDirectory => GetValue(ConfigurationKeys.DatabaseDirectory) as string ?? AppConfigProvider.Current.DatabaseDirectory;

        public string WorkingDirectory => GetValue(ConfigurationKeys.WorkingDirectory) as string ?? AppConfigProvider.Current.WorkingDirectory;
    }

    /// <summary>The names of the settings the migrator sets.</summary>
    public static class Settings
    {
        public const string DayFavoritesCount = "DayFavoritesCount";
        public const string ServerSettingsServers = "ServerSettingsServers";
        public const string AppsSettingsServer = "AppsSettingsServer";
    }

    /// <summary>Settings that change while the application runs, by name; Set gives a new instance.</summary>
    public class DynamicSettings
    {
        private readonly Dictionary<string, object> values;

        public DynamicSettings() : this(new Dictionary<string, object>())
        {
        }

        private DynamicSettings(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public object RecentSearches { get; set; }

        public IReadOnlyDictionary<string, object> Values => values;

        public DynamicSettings Set(string key, object value)
        {
            return new DynamicSettings(new Dictionary<string, object>(values) { [key] = value }) { RecentSearches = RecentSearches };
        }
    }
}

namespace Finkit.ManicTime.Utils
{
    /// <summary>Dynamic settings held in memory.</summary>
    public class MemorySettingsSource
    {
        public MemorySettingsSource(DynamicSettings settings)
        {
            CurrentSettings = settings;
        }

        public DynamicSettings CurrentSettings { get; }
    }

    public interface IDynamicSettingsSourceUpdater
    {
        Task UpdateAsync(DynamicSettings settings, CancellationToken cancellationToken);
    }
}

namespace Finkit.ManicTime.Shared
{
    /// <summary>The files of this machine's space: the local database in the database folder.</summary>
    public static class LocalSharedSpace
    {
        public static LocalFile LocalDatabaseFile => new LocalFile(Path.Combine(AppConfigProvider.Current.DatabaseDirectory, "ManicTime.sdf"));
    }

    public class LocalFile
    {
        public string Path { get; }

        public LocalFile(string path)
        {
            Path = path;
        }
    }

    /// <summary>Temporary file names that no other run uses.</summary>
    public class TempFileHandler
    {
        public string GetTempFileName(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName) + "_" + Guid.NewGuid().ToString("N") + Path.GetExtension(fileName);
        }
    }

    /// <summary>Writes how long a named operation took to the trace when disposed.</summary>
    public sealed class TimedOperation : IDisposable
    {
        private readonly string name;
        private readonly Stopwatch watch = Stopwatch.StartNew();

        private TimedOperation(string name)
        {
            this.name = name;
        }

        public static TimedOperation Start(string name, object context) => new TimedOperation(name);

        public void Dispose() => Trace.TraceInformation("{0}: {1}", name, watch.Elapsed);
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class EnumerableHelper
    {
        public static void Each<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        /// <summary>Lazily cuts the source into arrays of the given size; the last may be shorter.</summary>
        public static IEnumerable<T[]> Batch<T>(IEnumerable<T> source, int size)
        {
            var batch = new List<T>(size);
            foreach (var item in source)
            {
                batch.Add(item);
                if (batch.Count == size)
                {
                    yield return batch.ToArray();
                    batch.Clear();
                }
            }
            if (batch.Count > 0)
                yield return batch.ToArray();
        }
    }
}

namespace Finkit.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T Resolve<T>();
    }

    public class AutofacServiceLocator : IServiceLocator
    {
        private readonly IContainer container;

        public AutofacServiceLocator(IContainer container)
        {
            this.container = container;
        }

        public T Resolve<T>() => container.Resolve<T>();
    }
}
