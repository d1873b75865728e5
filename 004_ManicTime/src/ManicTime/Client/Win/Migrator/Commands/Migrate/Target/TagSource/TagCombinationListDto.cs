/*
 * A mutable data holder for one tag combination list: an integer id, two timestamp strings and the
 * array of combinations.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource {

    public class TagCombinationListDto {
        /// <summary>
        /// Used as both the document id and the string key, and refilled from the metadata id on
        /// load.
        /// </summary>
        private int tagCombinationListId;
        private string timestamp;
        /// <summary>
        /// Filled from the stored document's metadata timestamp, as distinct from the indexed
        /// Timestamp value.
        /// </summary>
        private string cacheTimestamp;

        private TagCombinationDto[] tagCombinations;

        public int TagCombinationListId {
            get => tagCombinationListId;
            set => tagCombinationListId = value;
        }

        public string Timestamp {
            get => timestamp;
            set => timestamp = value;
        }

        public string CacheTimestamp {
            get => cacheTimestamp;
            set => cacheTimestamp = value;
        }

        public TagCombinationDto[] TagCombinations {
            get => tagCombinations;
            set => tagCombinations = value;
        }
    }
}
