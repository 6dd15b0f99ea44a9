/*
 * A space-scoped proxy record with a host and port; every field is fixed at construction, since
 * the setters are private and there are no change methods.
 */
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Machines;

/// <summary>A proxy server that machines of a space are reached through.</summary>
public class Proxy(string id, SpaceId spaceId, string name, string host, int port) : IId, INamed, IMayHaveSpace
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public string Name { get; private set; } = name;
    public string Host { get; private set; } = host;
    public int Port { get; private set; } = port;

    /// <summary>
    /// Exposes the non-null SpaceId as nullable for IMayHaveSpace.
    /// </summary>
    SpaceId? IMayHaveSpace.SpaceId => SpaceId;
}
