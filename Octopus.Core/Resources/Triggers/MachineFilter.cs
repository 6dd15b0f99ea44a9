using Octopus.Core.Model.Triggers;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;

namespace Octopus.Core.Resources.Triggers;

/// <summary>Fires on events of deployment targets in the given environments.</summary>
public class MachineFilter : TriggerFilter
{
    public override TriggerFilterType FilterType => TriggerFilterType.Machine;
    public ReferenceCollection<DeploymentEnvironmentId> EnvironmentIds { get; private set; } = new();
}
