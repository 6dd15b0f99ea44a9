/*
 * Holds the target-selection settings for a deployment: how skipped machines are handled, which
 * target roles apply, and whether unhealthy targets are left out. The constructor sets each value
 * once, and nothing outside the class can change it afterwards.
 */
using Octopus.Server.MessageContracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

public class DeploymentConnectivityPolicyDto
{
    public DeploymentConnectivityPolicyDto(
        SkipMachineBehavior skipMachineBehavior,
        bool excludeUnhealthyTargets,
        ReferenceCollection targetRoles)
    {
        SkipMachineBehavior = skipMachineBehavior;
        TargetRoles = targetRoles;
        ExcludeUnhealthyTargets = excludeUnhealthyTargets;
    }

    public SkipMachineBehavior SkipMachineBehavior { get; private set; }
    public ReferenceCollection TargetRoles { get; private set; }
    public bool ExcludeUnhealthyTargets { get; private set; }
}
