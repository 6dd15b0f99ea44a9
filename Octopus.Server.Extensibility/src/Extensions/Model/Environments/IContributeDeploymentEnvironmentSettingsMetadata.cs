using System.Collections.Generic;
using Octopus.Server.Extensibility.Metadata;

namespace Octopus.Server.Extensibility.Extensions.Model.Environments
{
    /// <summary>
    /// The settings an extension adds to every environment.
    /// </summary>
    public interface IContributeDeploymentEnvironmentSettingsMetadata
    {
        string ExtensionId { get; }
        string ExtensionName { get; }
        List<PropertyMetadata> Properties { get; }
    }
}
