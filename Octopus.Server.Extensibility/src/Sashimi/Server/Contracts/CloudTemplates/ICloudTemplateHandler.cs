using Octopus.Server.Extensibility.Metadata;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.CloudTemplates;

/// <summary>Reads the templates of one cloud provider: their parameter types and their model.</summary>
public interface ICloudTemplateHandler
{
    bool CanHandleTemplate(string providerId, string template);
    Metadata.Metadata ParseTypes(string template);
    object ParseModel(string template);
}
