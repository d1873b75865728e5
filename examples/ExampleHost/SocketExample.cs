using System;
using System.Linq;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace ExampleHost
{
    /// <summary>
    /// socket [process name...]: builds the browser bridge plug-in and asks its retriever for the
    /// document of each process named.
    /// </summary>
    public static class SocketExample
    {
        public static int Run(string[] args)
        {
            var registry = new ServiceRegistry();
            Program.BuildPlugin(typeof(Plugins.Socket.PluginRegistrator), registry);
            var retreiver = registry.GetAll<IDocumentRetreiver>().Single();
            foreach (var processName in args)
            {
                var document = retreiver.GetDocument(new ApplicationInfo { ProcessName = processName });
                Console.WriteLine(document == null
                    ? processName + ": no document"
                    : processName + ": " + document.DocumentName + " (" + document.DocumentGroupName + "), title '" + document.Title + "'");
            }
            return 0;
        }
    }
}
