/*
 * Connects an extension's stored settings document with its API resource. Reading loads the stored
 * document, or a new default one when none is saved, and maps it through MapToResource. Modifying
 * loads the same way, lets ModifyModel apply the resource onto that document and saves it through
 * the store. Subclasses supply both mappings and the values listed with the server's
 * configuration.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration
{
    /// <summary>
    /// Shows an extension's settings document as a resource and applies a changed resource to it.
    /// </summary>
    public abstract class ExtensionConfigurationSettingsProvider<TConfiguration, TResource, TStore> : IConfigurationSettingsProvider
        where TConfiguration : ExtensionConfigurationDocument, new()
        where TResource : ExtensionConfigurationResource
        where TStore : IExtensionConfigurationStore<TConfiguration>
    {
        protected ExtensionConfigurationSettingsProvider(TStore configurationDocumentStore)
        {
            ConfigurationDocumentStore = configurationDocumentStore;
        }

        protected TStore ConfigurationDocumentStore { get; }

        public abstract string Id { get; }
        public abstract string ConfigurationSetName { get; }
        public abstract string Description { get; }
        public abstract ValueTask<List<IConfigurationValue>> GetConfigurationValues(CancellationToken cancellationToken);

        public TResource GetConfigurationResource() => MapToResource(ConfigurationDocumentStore.GetConfiguration() ?? new TConfiguration());

        /// <summary>
        /// This is a read-modify-write. ModifyModel receives the loaded document, so any field it
        /// leaves alone keeps its stored value. When nothing was stored, it edits the defaults and
        /// the first save creates the document.
        /// </summary>
        public void ModifyConfiguration(TResource resource)
        {
            var model = ConfigurationDocumentStore.GetConfiguration() ?? new TConfiguration();
            ModifyModel(resource, model);
            ConfigurationDocumentStore.SetConfiguration(model);
        }

        protected abstract TResource MapToResource(TConfiguration model);
        protected abstract void ModifyModel(TResource resource, TConfiguration model);
    }
}
