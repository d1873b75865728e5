using System;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Shared.Plugins;

namespace ExampleHost
{
    /// <summary>
    /// Does the host time tracker's part for one plug-in: builds its [Plugin] class with the
    /// stand-in registries, calls what it registered on the input given, and prints the result.
    /// The first argument names the plug-in; each has a class named after it plus "Example".
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var examples = typeof(Program).Assembly.GetTypes().Where(t => t.Name.EndsWith("Example")).ToList();
            var example = args.Length == 0 ? null : examples.FirstOrDefault(t => t.Name.Equals(args[0] + "Example", StringComparison.OrdinalIgnoreCase));
            if (example == null)
            {
                Console.Error.WriteLine("usage: ExampleHost.exe <" + string.Join("|", examples.Select(t => t.Name.Substring(0, t.Name.Length - 7).ToLowerInvariant())) + "> [arguments]");
                return 2;
            }
            try
            {
                return (int)example.GetMethod("Run").Invoke(null, new object[] { args.Skip(1).ToArray() });
            }
            catch (TargetInvocationException e)
            {
                for (var error = e.InnerException; error != null; error = error.InnerException)
                    Console.WriteLine("error: " + error.GetType().Name + ": " + error.Message);
                return 1;
            }
        }

        /// <summary>
        /// Builds a [Plugin] class as the host does: its constructor's parameters are taken from
        /// the services given, by type.
        /// </summary>
        public static object BuildPlugin(Type pluginType, params object[] services)
        {
            if (pluginType.GetCustomAttribute<PluginAttribute>() == null)
                throw new ArgumentException(pluginType + " is not a plug-in");
            var constructor = pluginType.GetConstructors().Single();
            var arguments = constructor.GetParameters()
                .Select(p => services.FirstOrDefault(p.ParameterType.IsInstanceOfType)
                    ?? throw new InvalidOperationException("The host has no " + p.ParameterType.Name + " for " + pluginType.Name))
                .ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
