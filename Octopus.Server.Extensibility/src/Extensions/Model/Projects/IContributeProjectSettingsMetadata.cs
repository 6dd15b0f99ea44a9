using System.Collections.Generic;
using Octopus.Server.Extensibility.Metadata;

namespace Octopus.Server.Extensibility.Extensions.Model.Projects
{
    /// <summary>
    /// The settings an extension adds to every project.
    /// </summary>
    public interface IContributeProjectSettingsMetadata
    {
        string ExtensionId { get; }
        string ExtensionName { get; }
        List<PropertyMetadata> Properties { get; }
    }
}
