using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration
{
    /// <summary>
    /// A named set of settings that the server lists with its own configuration.
    /// </summary>
    public interface IConfigurationSettingsProvider
    {
        string Id { get; }
        string ConfigurationSetName { get; }
        string Description { get; }
        ValueTask<List<IConfigurationValue>> GetConfigurationValues(CancellationToken cancellationToken);
    }
}
