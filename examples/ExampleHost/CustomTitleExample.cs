using System;
using System.IO;
using System.Linq;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace ExampleHost
{
    /// <summary>
    /// customtitle &lt;data folder&gt;: the host's folders are &lt;data folder&gt;/common (common rules),
    /// &lt;data folder&gt;/local (per-user rules) and &lt;data folder&gt;/app (the host's local data, where
    /// an old Plugins/CustomTitle.config is looked for). Each line read from the input is a
    /// process name, a space and the window's document path; the document the plug-in gives for
    /// it is printed.
    /// </summary>
    public static class CustomTitleExample
    {
        public static int Run(string[] args)
        {
            string dataFolder = Path.GetFullPath(args[0]);
            var registry = new ServiceRegistry();
            var plugin = Program.BuildPlugin(typeof(Plugins.CustomTitle.PluginRegistrator),
                new GlobalAppSettingsSnapshot(Path.Combine(dataFolder, "app")),
                registry,
                new PluginContext("Plugins.CustomTitle", Path.Combine(dataFolder, "common"), Path.Combine(dataFolder, "local")));
            var retreiver = registry.GetAll<IDocumentRetreiver>().Single();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                int space = line.IndexOf(' ');
                var application = new ApplicationInfo
                {
                    ProcessName = space < 0 ? line : line.Substring(0, space),
                    DocumentPath = space < 0 ? "" : line.Substring(space + 1)
                };
                var document = retreiver.GetDocument(application);
                Console.WriteLine(document == null
                    ? application.ProcessName + ": no document"
                    : application.ProcessName + ": path '" + document.Path + "', title '" + document.Title + "', type " + document.DocumentType);
            }
            ((IDisposable)plugin).Dispose();
            return 0;
        }
    }
}
