using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Core.Model.Machines;

/// <summary>How the server reaches a machine; each kind names its communication style.</summary>
public abstract class Endpoint
{
    public abstract CommunicationStyle CommunicationStyle { get; }
}
