namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource {
    using System.Threading;
    using System.Threading.Tasks;
    using global::Shared.Storage.DocumentDb;

    /// <summary>
    /// Registers how tag combination lists are keyed, versioned and rebuilt in the document
    /// database.
    /// </summary>
    public class TagCombinationListDatabase {
        private readonly DocumentDatabase documentDatabase;

        public TagCombinationListDatabase(DocumentDatabase documentDatabase) {
            this.documentDatabase = documentDatabase;
            // The mapping must be configured here, before any save, so the database knows the key
            // and timestamp for this document type.
            DocumentConfiguration<TagCombinationListDto> configuration = Sentinel143.fmp(
                DocumentConfiguration.Create<TagCombinationListDto>(), ResourceStrings.dar(25904));
            configuration = Sentinel145.fmt(
                Sentinel144.fmr(configuration, x => x.TagCombinationListId, false));
            configuration = Sentinel146.fmv(
                configuration,
                x => Sentinel150.fnd(x),
                key => adv.fap(qh.dzo(adu.fan(key))));
            configuration = Sentinel147.fmx(configuration, x => x.Timestamp);
            this.documentDatabase.Configure<TagCombinationListDto>(
                Sentinel148.fmz(configuration, (x, md) => {
                    Sentinel151.fnf(x, adx.fat(adw.far(md)));
                    Sentinel152.fnh(x, ady.fav(md));
                    return x;
                })
            );
        }

        /// <summary>
        /// Creates a new document; the stored result is returned, not the argument.
        /// </summary>
        public async Task<TagCombinationListDto> SaveTagCombinationListAsync(
            TagCombinationListDto tagCombinationListDto, CancellationToken cancellationToken) {
            return await documentDatabase.CreateAsync(tagCombinationListDto, cancellationToken).ConfigureAwait(false);
        }
    }
}
