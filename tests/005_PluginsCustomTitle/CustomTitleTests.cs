using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Xunit;

namespace Tests.P005
{
    public class CustomTitleTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ct-" + Guid.NewGuid().ToString("N"));
        private IDisposable plugin;

        private string CommonFile => Path.Combine(folder, "common", "CustomTitle_Common.txt");
        private string LocalFile => Path.Combine(folder, "local", "CustomTitle_Common.txt");
        private string OldFile => Path.Combine(folder, "app", "Plugins", "CustomTitle.config");

        private static void Write(string path, params string[] lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, string.Join(Environment.NewLine, lines) + Environment.NewLine);
        }

        private IDocumentRetreiver Start()
        {
            var registry = new ServiceRegistry();
            plugin = (IDisposable)ExampleHost.Program.BuildPlugin(typeof(Plugins.CustomTitle.PluginRegistrator),
                new GlobalAppSettingsSnapshot(Path.Combine(folder, "app")), registry,
                new PluginContext("Plugins.CustomTitle", Path.Combine(folder, "common"), Path.Combine(folder, "local")));
            return registry.GetAll<IDocumentRetreiver>().Single();
        }

        private static DocumentInfo Get(IDocumentRetreiver retreiver, string process, string path) =>
            retreiver.GetDocument(new ApplicationInfo { ProcessName = process, DocumentPath = path });

        public void Dispose()
        {
            plugin?.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void StartCopiesOldRulesFileAndCreatesStarterFile()
        {
            Write(OldFile, "notepad, (.*) - Notepad");
            var retreiver = Start();
            Assert.Equal(File.ReadAllText(OldFile), File.ReadAllText(LocalFile));
            Assert.Equal("a.txt", Get(retreiver, "NOTEPAD", "a.txt - Notepad").Path);

            plugin.Dispose();
            Directory.Delete(folder, true);
            Start();
            Assert.StartsWith("#", File.ReadAllText(LocalFile));
        }

        [Fact]
        public void OldFileWithStarterTextIsDeleted()
        {
            Start();
            plugin.Dispose();
            Write(OldFile);
            File.Copy(LocalFile, OldFile, true);
            Start();
            Assert.False(File.Exists(OldFile));
        }

        [Fact]
        public void LookupAppliesFirstMatchingRule()
        {
            Write(CommonFile,
                "# winword, (.*)",
                "winword, (x*)(.*)",
                "excel, ^(.*)\\.xlsx$, $1.sheet, ([^/]+)$, Sheet $1",
                "excel, (.*)");
            var retreiver = Start();
            var captured = Get(retreiver, "winword", "report.docx");
            Assert.Equal("report.docx", captured.Path);
            Assert.Equal("report.docx", captured.Title);
            Assert.Equal("File", captured.DocumentType);
            var replaced = Get(retreiver, "excel", "/d/book.xlsx");
            Assert.Equal("/d/book.sheet", replaced.Path);
            Assert.Equal("/d/Sheet book.xlsx", replaced.Title);
            Assert.Equal("/d/book.csv", Get(retreiver, "excel", "/d/book.csv").Path);
            Assert.Null(Get(retreiver, "notepad", "a.txt"));
        }

        [Fact]
        public void CommentedRuleAndMissingFileGiveNoDocument()
        {
            Write(CommonFile, "#notepad, (.*)");
            var retreiver = Start();
            Assert.Null(Get(retreiver, "notepad", "a.txt"));
            File.Delete(LocalFile);
            File.Delete(CommonFile);
            Thread.Sleep(1000);
            Assert.Null(Get(retreiver, "notepad", "a.txt"));
        }

        [Fact]
        public void EditingCommonRulesReloadsThem()
        {
            Write(CommonFile, "notepad, (.*) - Notepad");
            var retreiver = Start();
            Assert.Null(Get(retreiver, "calc", "sum"));
            Write(CommonFile, "calc, (.+)");
            var watch = Stopwatch.StartNew();
            while (Get(retreiver, "calc", "sum") == null && watch.Elapsed < TimeSpan.FromSeconds(15))
                Thread.Sleep(200);
            Assert.Equal("sum", Get(retreiver, "calc", "sum")?.Path);

            // An editor that saves to a temporary file and renames it onto the rules file.
            var saved = Path.Combine(folder, "common", "saved.tmp");
            Write(saved, "vim, (.+)");
            File.Replace(saved, CommonFile, null);
            watch.Restart();
            while (Get(retreiver, "vim", "x.c") == null && watch.Elapsed < TimeSpan.FromSeconds(15))
                Thread.Sleep(200);
            Assert.Equal("x.c", Get(retreiver, "vim", "x.c")?.Path);
        }
    }
}
