using System.IO;
using Autofac;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Export
{
    /// <summary>Reads timelines, folders and groups from an exported JSON file instead of the database.</summary>
    public interface ISourceTimelineAndFolderReader
    {
        SourceTimeline[] ReadTimelines(string file);
        SourceFolder[] ReadFolders(string file);
        SourceGroup[] ReadGroups(string file);
    }

    /// <summary>The file holds one object: { "Timelines": [...], "Folders": [...], "Groups": [...] }.</summary>
    public class SourceTimelineAndFolderJsonReader : ISourceTimelineAndFolderReader
    {
        public SourceTimeline[] ReadTimelines(string file) => Read(file).Timelines ?? new SourceTimeline[0];

        public SourceFolder[] ReadFolders(string file) => Read(file).Folders ?? new SourceFolder[0];

        public SourceGroup[] ReadGroups(string file) => Read(file).Groups ?? new SourceGroup[0];

        private static ExportFile Read(string file) =>
            JsonConvert.DeserializeObject<ExportFile>(File.ReadAllText(file), JsonSettingsProvider.GetSettings());

        private class ExportFile
        {
            public SourceTimeline[] Timelines { get; set; }
            public SourceFolder[] Folders { get; set; }
            public SourceGroup[] Groups { get; set; }
        }
    }

    public static class TimelineAndFolderReaderRegistration
    {
        public static ContainerBuilder RegisterTimelineAndFolderReaders(this ContainerBuilder builder)
        {
            builder.RegisterType<SourceTimelineAndFolderJsonReader>().As<ISourceTimelineAndFolderReader>();
            return builder;
        }
    }
}
