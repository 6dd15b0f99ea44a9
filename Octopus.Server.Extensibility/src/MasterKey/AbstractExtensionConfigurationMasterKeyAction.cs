/*
 * Saves an extension's settings document again through the store when a subclass says it should:
 * the subclass names the document's Id and decides in ShouldHandle, and Execute reads, checks and
 * updates in that order.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;
using Octopus.Server.Extensibility.Extensions.Infrastructure.MasterKey;

namespace Octopus.Server.Extensibility.MasterKey
{
    /// <summary>
    /// Saves an extension's settings document again when it holds secrets, so that they are
    /// written with the master key in force.
    /// </summary>
    public abstract class AbstractExtensionConfigurationMasterKeyAction<TConfiguration> : IMasterKeyAction
        where TConfiguration : ExtensionConfigurationDocument
    {
        readonly IMasterKeyActionExtensionConfigurationDocumentStore store;

        protected AbstractExtensionConfigurationMasterKeyAction(IMasterKeyActionExtensionConfigurationDocumentStore store)
        {
            this.store = store;
        }

        /// <summary>
        /// The id under which the store looks the document up.
        /// </summary>
        protected abstract string Id { get; }

        protected abstract bool ShouldHandle(TConfiguration config);

        public async Task Execute(CancellationToken cancellationToken)
        {
            var config = await store.Get<TConfiguration>(Id, cancellationToken);
            // A missing document, or one ShouldHandle turns down, is left as it is and nothing is
            // written.
            if (config == null || !ShouldHandle(config))
                return;

            await store.Update(config, cancellationToken);
        }
    }
}
