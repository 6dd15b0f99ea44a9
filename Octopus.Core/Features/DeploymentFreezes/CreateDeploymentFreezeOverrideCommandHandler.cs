/*
 * Runs the wrapped deployment command through the mediator, then stores a freeze override record
 * that links the new deployment's id to the freezes it overrides and the reason given, in the
 * command's space.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.DeploymentFreezes;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.DeploymentFreeze;
using Octopus.Server.MessageContracts.Features.Deployments;

namespace Octopus.Core.Features.DeploymentFreezes;

/// <summary>Creates the deployment inside the freezes given and records the override, with its reason.</summary>
public class CreateDeploymentFreezeOverrideCommandHandler(IMediator mediator, IDocumentStore<DeploymentFreezeOverride, string> overrides)
    : IHandleCommand<CreateDeploymentFreezeOverrideCommand, CreateDeploymentFreezeOverrideResponse>
{
    public async Task<CreateDeploymentFreezeOverrideResponse> Handle(CreateDeploymentFreezeOverrideCommand command, CancellationToken cancellationToken)
    {
        // The deployment must exist first because the override record needs its id. If this call
        // throws, no override is stored.
        var deployment = (await mediator.Do(command.DeploymentCommand, cancellationToken)).Deployment;
        // A fresh override id is allocated before Add. A failure here leaves the deployment
        // created without an override record.
        await overrides.Add(new DeploymentFreezeOverride(await overrides.AllocateId(cancellationToken), command.SpaceId, deployment.Id, command.DeploymentFreezeIds, command.Reason), cancellationToken);
        // Returns the deployment as the mediator produced it.
        return new CreateDeploymentFreezeOverrideResponse(deployment);
    }
}
