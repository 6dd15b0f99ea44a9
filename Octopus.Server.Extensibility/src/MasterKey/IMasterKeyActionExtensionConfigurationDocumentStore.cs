/*
 * Loads and saves extension settings documents by id for master-key actions. Get may yield null,
 * so check its result before calling Update.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;

namespace Octopus.Server.Extensibility.MasterKey
{
    public interface IMasterKeyActionExtensionConfigurationDocumentStore
    {
        Task<TDocument?> Get<TDocument>(string id, CancellationToken cancellationToken) where TDocument : ExtensionConfigurationDocument;
        Task Update<TDocument>(TDocument document, CancellationToken cancellationToken) where TDocument : ExtensionConfigurationDocument;
    }
}
