/*
 * Pairs an array of tag strings with a notes string. Both are fixed at construction, since the
 * fields are readonly and have no setters.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource {

    public class TagCombinationDto {
        private readonly string[] tags;
        private readonly string notes;

        public string[] Tags => tags;

        public string Notes => notes;

        public TagCombinationDto(string[] tags, string notes) {
            this.tags = tags;
            this.notes = notes;
        }
    }
}
