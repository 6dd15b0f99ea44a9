/*
 * Deletes child Kubernetes monitored resources by passing the command's application instance,
 * machine and resource keys straight to the child resource repository, then returns an empty
 * response.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Machines.DeploymentTargets;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Serilog;
using Octopus.Server.MessageContracts.Features.Observability;

namespace Octopus.Observability.Features.LiveStatus;

public class DeleteChildKubernetesMonitoredResourcesCommandHandler : IHandleCommand<DeleteChildKubernetesMonitoredResourcesCommand,
    DeleteChildKubernetesMonitoredResourcesResponse>
{
    readonly ILogger logger;
    readonly ChildKubernetesMonitoredResourceRepository childResourceRepository;

    public DeleteChildKubernetesMonitoredResourcesCommandHandler(ILogger logger, ChildKubernetesMonitoredResourceRepository childResourceRepository)
    {
        this.logger = logger;
        this.childResourceRepository = childResourceRepository;
    }

    public async Task<DeleteChildKubernetesMonitoredResourcesResponse> Handle(DeleteChildKubernetesMonitoredResourcesCommand command,
        CancellationToken cancellationToken)
    {
        // The machine id is converted to a resource source id and the keys are copied to an array,
        // because the repository takes both in those forms; whatever it throws is not caught here.
        await childResourceRepository.DeleteImmediately(command.ApplicationInstanceId, command.MachineId.ToResourceSourceId(),
            command.ResourceKeys.ToArray(), cancellationToken);
        return new DeleteChildKubernetesMonitoredResourcesResponse();
    }
}
