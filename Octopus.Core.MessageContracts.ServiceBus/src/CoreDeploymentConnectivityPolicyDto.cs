/*
 * Carries a deployment's connectivity policy as a message payload. The constructor stores its four
 * arguments into properties with private setters and does no validation, so a null id or null
 * roles collection passes through unchanged.
 */
namespace Octopus.Core.MessageContracts.ServiceBus
{
    public class CoreDeploymentConnectivityPolicyDto
    {
        public CoreDeploymentConnectivityPolicyDto(string id, CoreSkipMachineBehaviorDto skipMachineBehavior, bool excludeUnhealthyTargets, Octopus.Server.MessageContracts.ReferenceCollection targetRoles)
        {
            Id = id;
            SkipMachineBehavior = skipMachineBehavior;
            TargetRoles = targetRoles;
            ExcludeUnhealthyTargets = excludeUnhealthyTargets;
        }

        public string Id { get; private set; }
        public CoreSkipMachineBehaviorDto SkipMachineBehavior { get; private set; }
        public Octopus.Server.MessageContracts.ReferenceCollection TargetRoles { get; private set; }
        public bool ExcludeUnhealthyTargets { get; private set; }
    }
}
