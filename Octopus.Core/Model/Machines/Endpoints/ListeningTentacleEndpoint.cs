using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Core.Model.Machines.Endpoints;

/// <summary>An agent that listens at an address the server calls.</summary>
public class ListeningTentacleEndpoint(string uri, string thumbprint) : Endpoint
{
    public override CommunicationStyle CommunicationStyle => CommunicationStyle.TentaclePassive;
    public string Uri { get; private set; } = uri;
    public string Thumbprint { get; private set; } = thumbprint;
}
