using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.MessageContracts.Features.DeploymentFreeze;

/// <summary>Creates a deployment inside the given freezes, overriding them for the reason given.</summary>
public record CreateDeploymentFreezeOverrideCommand(SpaceId SpaceId, CreateDeploymentCommand DeploymentCommand, ReferenceCollection<DeploymentFreezeId> DeploymentFreezeIds, string Reason) : ICommand<CreateDeploymentFreezeOverrideCommand, CreateDeploymentFreezeOverrideResponse>;
