using System.Linq;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags
{
    public class SourcePinnedTag
    {
        public string[] Tags { get; set; }
        public string Notes { get; set; }
    }

    /// <summary>The PinnedTags settings document: the pinned tag combinations in order.</summary>
    public class SourcePinnedTagsDocument
    {
        public SourcePinnedTag[] PinnedTags { get; set; }
    }

    public static class SourcePinnedTagsMapper
    {
        public static SourcePinnedTag[] Map(SourcePinnedTagsDocument document) =>
            (document?.PinnedTags ?? new SourcePinnedTag[0]).Where(x => x?.Tags != null).ToArray();
    }
}
