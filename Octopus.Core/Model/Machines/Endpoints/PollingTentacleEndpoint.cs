using System;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Core.Model.Machines.Endpoints;

/// <summary>An agent that polls the server, known by its subscription address.</summary>
public class PollingTentacleEndpoint(Uri uri, string thumbprint) : Endpoint
{
    public override CommunicationStyle CommunicationStyle => CommunicationStyle.TentacleActive;
    public Uri Uri { get; private set; } = uri;
    public string Thumbprint { get; private set; } = thumbprint;
}
