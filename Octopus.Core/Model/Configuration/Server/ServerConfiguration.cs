using Octopus.Data.Model;

namespace Octopus.Core.Model.Configuration.Server;

/// <summary>The server's settings, one document with a fixed id.</summary>
public class ServerConfiguration : IId
{
    public const string SingletonId = "ServerConfiguration";

    public string Id { get; private set; } = SingletonId;
    public string? ServerUri { get; set; }
}
