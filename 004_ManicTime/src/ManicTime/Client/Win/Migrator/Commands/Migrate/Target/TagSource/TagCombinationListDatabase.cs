/*
 * Stores tag combination lists in a document database. The constructor must run before any save,
 * because it registers how TagCombinationListDto documents are named, keyed, indexed and rebuilt
 * from stored metadata. Saving then passes the DTO to the database's create call.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource {
    using System.Threading;
    using System.Threading.Tasks;
    using global::Shared.Storage.DocumentDb;

    public class TagCombinationListDatabase {
        private readonly DocumentDatabase documentDatabase;

        public TagCombinationListDatabase(DocumentDatabase documentDatabase) {
            this.documentDatabase = documentDatabase;
            DocumentConfiguration<TagCombinationListDto> configuration = DocumentConfiguration.Create<TagCombinationListDto>()
                .WithName(ResourceStrings.GetString(25904));
            // The document id comes from the integer TagCombinationListId.
            configuration = configuration.WithId(x => x.TagCombinationListId, false);
            // The key is formatted with the invariant culture, so an id of -5 always becomes "-5"
            // whatever the machine's locale.
            configuration = configuration.WithKey(
                x => x.TagCombinationListId,
                key => key.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Timestamp is indexed so that stored lists can be looked up by it.
            configuration = configuration.WithIndex(x => x.Timestamp);
            this.documentDatabase.Configure<TagCombinationListDto>(
                configuration.WithDocumentMetadata((x, md) => {
                    x.TagCombinationListId = System.Convert.ToInt32(md.Id);
                    x.CacheTimestamp = md.Timestamp;
                    return x;
                })
            );
        }

        /// <summary>
        /// Returns whatever the database's create call returns for the DTO.
        /// </summary>
        public async Task<TagCombinationListDto> SaveTagCombinationListAsync(
            TagCombinationListDto tagCombinationListDto, CancellationToken cancellationToken) {
            return await documentDatabase.CreateAsync(tagCombinationListDto, cancellationToken).ConfigureAwait(false);
        }
    }
}
