using System;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public interface ITagSourceInstanceDatabase
    {
        Task<TagSourceInstanceDocument> SaveAsync(TagSourceInstanceDocument tagSourceInstance, CancellationToken cancellationToken);
    }

    /// <summary>A tag source instance as stored; the id is given by the store.</summary>
    public class TagSourceInstanceDocument
    {
        public int Id { get; set; }
        public string ServiceProviderId { get; set; }
        public string Name { get; set; }
        public string[] StartingTags { get; set; }
        public bool IsApprovedTagSource { get; set; }
        public string SerializedSettings { get; set; }
        public string Timestamp { get; set; }
    }

    /// <summary>Writes tag source instances into the document store; the result carries the new id.</summary>
    public class TagSourceInstanceDatabase : ITagSourceInstanceDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public TagSourceInstanceDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
            documentDatabase.Configure(DocumentConfiguration.Create<TagSourceInstanceDocument>()
                .WithId(x => x.Id)
                .WithDocumentMetadata((x, metadata) =>
                {
                    x.Id = Convert.ToInt32(metadata.Id);
                    x.Timestamp = metadata.Timestamp;
                    return x;
                }));
        }

        public Task<TagSourceInstanceDocument> SaveAsync(TagSourceInstanceDocument tagSourceInstance, CancellationToken cancellationToken)
        {
            return documentDatabase.CreateAsync(tagSourceInstance, cancellationToken);
        }
    }
}
