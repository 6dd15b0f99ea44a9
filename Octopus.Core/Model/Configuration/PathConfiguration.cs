using Octopus.Data.Model;

namespace Octopus.Core.Model.Configuration;

/// <summary>The folders the server was configured with, one document with a fixed id.</summary>
public class PathConfiguration : IId
{
    public string Id { get; private set; } = Octopus.Core.Configuration.PathConfigurationStore.SingletonId;
}
