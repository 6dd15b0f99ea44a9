using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.Extensions.Infrastructure;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Configuration
{
    /// <summary>
    /// Saves the settings document with its defaults (switched off) the first time; stored
    /// settings are kept.
    /// </summary>
    class GenericOidcDatabaseInitializer : ExecuteWhenDatabaseInitializes
    {
        readonly IGenericOidcConfigurationStore configurationStore;

        public GenericOidcDatabaseInitializer(IGenericOidcConfigurationStore configurationStore)
        {
            this.configurationStore = configurationStore;
        }

        public override Task Execute(CancellationToken cancellationToken)
        {
            if (configurationStore.GetConfiguration() == null)
                configurationStore.SetConfiguration(new GenericOidcConfiguration());
            return Task.CompletedTask;
        }
    }
}
