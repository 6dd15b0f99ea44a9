// Stand-in for Octopus.Data (a library of the product's maker, not served): the store of the
// server's settings documents, one document per id.
using System.Threading;
using System.Threading.Tasks;
using Octopus.Data.Model;

namespace Octopus.Data.Storage.Configuration;

public interface IConfigurationStore
{
    TDocument? Get<TDocument>(string id) where TDocument : class, IId;

    Task<TDocument?> GetAsync<TDocument>(string id, CancellationToken cancellationToken) where TDocument : class, IId;

    void Create<TDocument>(TDocument document) where TDocument : class, IId;

    void Update<TDocument>(TDocument document) where TDocument : class, IId;
}
