/*
 * Reads and writes an extension's stored settings. The enabled flag can be read synchronously or
 * asynchronously, and the generic form also reads and writes the whole settings document.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration
{
    public interface IExtensionConfigurationStore
    {
        string Id { get; }
        bool GetIsEnabled();
        void SetIsEnabled(bool isEnabled);
        Task<bool> GetIsEnabledAsync(CancellationToken cancellationToken);
    }

    public interface IExtensionConfigurationStore<TConfiguration> : IExtensionConfigurationStore
        where TConfiguration : ExtensionConfigurationDocument
    {
        /// <summary>
        /// May return null, so callers must handle a missing document.
        /// </summary>
        TConfiguration? GetConfiguration();
        void SetConfiguration(TConfiguration configuration);
    }
}
