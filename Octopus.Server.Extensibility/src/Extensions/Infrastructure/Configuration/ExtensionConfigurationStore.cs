/*
 * Reads and writes one extension's settings document in the configuration store, under the key
 * given by Id. Reads fall back to a new default document whenever nothing is stored.
 * SetConfiguration creates the document on the first save and updates it after that. GetProperty
 * and SetProperty let subclasses read or change a single field. Each SetProperty call loads,
 * changes and saves the whole document.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Data.Storage.Configuration;

namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration
{
    /// <summary>
    /// Reads and writes the extension's settings document under <see cref="Id"/>. Until the document
    /// is saved, reads see the document's defaults.
    /// </summary>
    public abstract class ExtensionConfigurationStore<TConfiguration> : IExtensionConfigurationStore<TConfiguration>
        where TConfiguration : ExtensionConfigurationDocument, new()
    {
        protected ExtensionConfigurationStore(IConfigurationStore configurationStore)
        {
            ConfigurationStore = configurationStore;
        }

        protected IConfigurationStore ConfigurationStore { get; }

        public abstract string Id { get; }

        public bool GetIsEnabled() => GetProperty(doc => doc.IsEnabled);

        public void SetIsEnabled(bool isEnabled) => SetProperty(doc => doc.IsEnabled = isEnabled);

        public async Task<bool> GetIsEnabledAsync(CancellationToken cancellationToken)
        {
            var doc = await ConfigurationStore.GetAsync<TConfiguration>(Id, cancellationToken);
            // The async read uses the same fallback, so a missing document reports the default
            // IsEnabled.
            return (doc ?? new TConfiguration()).IsEnabled;
        }

        public TConfiguration? GetConfiguration() => ConfigurationStore.Get<TConfiguration>(Id);

        public void SetConfiguration(TConfiguration configuration)
        {
            // Create or Update is chosen by a fresh lookup under Id. The document saved is
            // whichever one was passed in.
            if (ConfigurationStore.Get<TConfiguration>(Id) == null)
                ConfigurationStore.Create(configuration);
            else
                ConfigurationStore.Update(configuration);
        }

        protected TProperty GetProperty<TProperty>(Func<TConfiguration, TProperty> get) => get(GetConfiguration() ?? new TConfiguration());

        /// <summary>
        /// Each call is a full load, change and save, so two SetProperty calls in a row mean two
        /// reads and two writes.
        /// </summary>
        protected void SetProperty(Action<TConfiguration> set)
        {
            var doc = GetConfiguration() ?? new TConfiguration();
            set(doc);
            SetConfiguration(doc);
        }
    }
}
