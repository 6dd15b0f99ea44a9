/*
 * Outcomes of verifying an Argo CD application; Unknown is first, so it is the default value.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public enum ExecutionVerifyArgoCDApplicationHealthyOutcome
    {
        Unknown,
        Synced,
        Superseded,
        Timeout
    }
}
