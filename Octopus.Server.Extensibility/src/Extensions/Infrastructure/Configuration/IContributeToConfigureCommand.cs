using System.Collections.Generic;

namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration
{
    /// <summary>
    /// Adds options to the server's configure command.
    /// </summary>
    public interface IContributeToConfigureCommand
    {
        IEnumerable<ConfigureCommandOption> GetOptions();
    }
}
