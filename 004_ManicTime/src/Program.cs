/*
 * Runs the migrator as a console program: it parses a verb (info or migrate), runs the matching
 * command and returns its result as the exit code. Main hooks assembly resolution for the
 * CommandLine library and turns Ctrl+C into a cancellation token before MainAsync runs.
 * CommandLine.dll is loaded from a lib folder under the current directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using CommandLine;
using CommandLine.Text;
using Finkit.ManicTime.AppConfig;
using Finkit.ManicTime.Shared.AppSettings;
using ManicTime.Client.Win.Migrator;
using ManicTime.Client.Win.Migrator.Commands;
using ManicTime.Client.Win.Migrator.Commands.View;

class Program
{
    private static readonly Stopwatch Watch = Stopwatch.StartNew();
    private static bool _lockShown = false;

    static int Main(string[] args)
    {
        var result = 0;
        var cancellationSource = new CancellationTokenSource();
        // The handler is attached before MainAsync runs, so the CommandLine assembly that
        // MainAsync needs can be found in the lib folder.
        AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

        Console.CancelKeyPress += (s, ev) =>
        {
            // Setting Cancel keeps the process from ending on Ctrl+C. The running command sees the
            // cancelled token instead.
            ev.Cancel = true;
            cancellationSource.Cancel();
        };

        // Blocks the main thread until the async work finishes. Its integer becomes the process
        // exit code.
        result = MainAsync(args, cancellationSource.Token).Result;

        if (_lockShown)
        {
            ConsoleUtils.WriteElapsed(() => Watch.Elapsed);
            ConsoleUtils.WriteInfo($"Error code: {result}");
            Console.ReadKey();
        }
        return result;
    }

    private static async Task<int> MainAsync(string[] args, CancellationToken cancellationToken)
    {
        AppConfigProvider.ConfigureForMigration();
        Func<TimeSpan> TimeCode = () => Watch.Elapsed;

        ConsoleUtils.WriteInfo("Started");
        using (ConsoleUtils.MeasureScope(TimeCode))
        {
            // The parser picks one of the two verb types. A parsed verb runs as an ICommand, and
            // parse errors go to ErrorCommand, so both paths produce an exit code.
            var result = await Parser.Default
                .ParseArguments(
                    args,
                    typeof(InfoCommand),
                    typeof(MigrateCommand))
                .MapResult<ICommand, Task<int>>(
                    command => command.RunAsync(cancellationToken),
                    errors => new ErrorCommand(errors).RunAsync(cancellationToken)
                ).ConfigureAwait(false);
            ConsoleUtils.WriteInfo(() => $"Done processing \"{string.Join(" ", args)}\" ==> \"{result}\"");
            return result;
        }
    }

    private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
    {
        try
        {
            // This is a substring match, so any requested name containing "CommandLine" is served
            // from the same file. Other names return null and resolution fails as usual.
            if (args.Name.Contains("CommandLine"))
                return LoadDllAssembly();

            return null;
        }
        catch (Exception e)
        {
            ConsoleUtils.WriteError($"Could not load {args.Name} when trying to resolve for {args.RequestingAssembly?.FullName}, exception: {e}");
            return null;
        }
    }

    private static Assembly LoadDllAssembly()
    {
        // The path comes from the working directory, not the executable's folder, so starting the
        // program elsewhere makes this lookup fail.
        var libraryDirectoryPath = Path.Combine(Environment.CurrentDirectory, "lib");
        var specificAssemblyName = "CommandLine";
        var libraryFile = new FileInfo(
            Path.Combine(libraryDirectoryPath, string.Format("{0}.dll", specificAssemblyName)));

        if (!libraryFile.Exists)
            throw new Exception(libraryFile.FullName);

        // If the file is reported as blocked, it is unblocked before LoadFile loads it from that
        // exact path.
        if (FileUnblocker.IsBlocked(libraryFile.FullName))
            FileUnblocker.Unblock(libraryFile.FullName);

        return Assembly.LoadFile(libraryFile.FullName);
    }
    
}
