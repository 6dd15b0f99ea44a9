/*
 * Holds the settings for a manual intervention: responsible team ids, whether concurrent
 * deployments are blocked, and the instruction text. The team list is stored by reference and
 * stays mutable.
 */
using Octopus.Server.MessageContracts.Features.Teams;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    public class InterruptionVariablesDto
    {
        public InterruptionVariablesDto(List<TeamId> responsibleTeamIds, bool blockConcurrentDeployments, string instructions)
        {
            ResponsibleTeamIds = responsibleTeamIds;
            BlockConcurrentDeployments = blockConcurrentDeployments;
            Instructions = instructions;
        }

        public List<TeamId> ResponsibleTeamIds { get; }
        public bool BlockConcurrentDeployments { get; }
        public string Instructions { get; }
    }
}
