// Stand-in for the host time tracker's plug-in SDK: only the members the parts call.
using System;
using System.Collections.Generic;
using System.IO;

namespace Finkit.ManicTime.Shared.Plugins
{
    /// <summary>Marks the class the host builds when it loads a plug-in.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    public interface IServiceRegistry
    {
        void RegisterInstance<T>(T instance);
        /// <summary>Registers T to be built by constructor injection from the registered services.</summary>
        void RegisterInstance<T>();
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders
{
    /// <summary>Keeps each registered instance under the type it was registered as.</summary>
    public class ServiceRegistry : IServiceRegistry
    {
        private readonly List<KeyValuePair<Type, object>> instances = new List<KeyValuePair<Type, object>>();

        public void RegisterInstance<T>(T instance)
        {
            instances.Add(new KeyValuePair<Type, object>(typeof(T), instance));
        }

        /// <summary>Builds T now, its constructor's parameters taken from what is registered.</summary>
        public void RegisterInstance<T>()
        {
            RegisterInstance(new ObjectBuilding.ServiceContainer(instances.ConvertAll(pair => pair.Value).ToArray()).Build<T>());
        }

        public IEnumerable<T> GetAll<T>()
        {
            foreach (var pair in instances)
                if (pair.Key == typeof(T))
                    yield return (T)pair.Value;
        }
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    /// <summary>What the host tells a plug-in about itself: its id and its data folders.</summary>
    public class PluginContext
    {
        public PluginContext(string pluginId, string commonAppDataFolderPath, string localAppDataFolderPath)
        {
            PluginId = pluginId;
            CommonAppDataFolderPath = commonAppDataFolderPath;
            LocalAppDataFolderPath = localAppDataFolderPath;
        }

        public string PluginId { get; }
        private string CommonAppDataFolderPath { get; }
        private string LocalAppDataFolderPath { get; }

        public string GetCommonAppDataFolderPath() => CommonAppDataFolderPath;
        public string GetLocalAppDataFolderPath() => LocalAppDataFolderPath;
    }
}

namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        string GetLocalAppDataDir();
    }

    /// <summary>The host's settings as read once at start.</summary>
    public partial class GlobalAppSettingsSnapshot : IGlobalAppSettingsSnapshot
    {
        private readonly string localAppDataDir;

        public GlobalAppSettingsSnapshot(string localAppDataDir)
        {
            this.localAppDataDir = localAppDataDir;
        }

        public string GetLocalAppDataDir() => localAppDataDir;
    }
}
