using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Core.Model.Machines;

/// <summary>How the server reaches a machine; each kind names its communication style and its type of target (named after the style unless the kind says otherwise).</summary>
public abstract class Endpoint
{
    public abstract CommunicationStyle CommunicationStyle { get; }
    public virtual DeploymentTargetType DeploymentTargetType => new(CommunicationStyle.ToString(), CommunicationStyle.ToString());
}
