/*
 * Creates deployments of an existing release for an untenanted request, in the same order as the
 * tenanted handler. Handle resolves the project by name and parses the release version. It fetches
 * that release and, when requested, refreshes its variable snapshot. It passes the project and
 * release id to UntenantedDeploymentFactory and maps each resulting deployment to an id and task
 * id pair. All lookups and commands go through the injected mediator with the caller's
 * cancellation token.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts;
using Octopus.Server.MessageContracts.Base;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Deployments;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Versioning;
using Octopus.Versioning.Octopus;
using Serilog;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions
{
    public class CreateDeploymentUntenantedCommandV1Handler : IHandleCommand<CreateDeploymentUntenantedCommandV1, CreateDeploymentUntenantedResponseV1>
    {
        readonly IMediator mediator;
        readonly ILogger log;
        public CreateDeploymentUntenantedCommandV1Handler(IMediator mediator, ILogger log)
        {
            this.mediator = mediator;
            this.log = log;
        }

        /// <summary>
        /// The order matters. The release must be fetched before the snapshot update, and the
        /// update must finish before deploying so the deployment sees the refreshed variables.
        /// </summary>
        public async Task<CreateDeploymentUntenantedResponseV1> Handle(CreateDeploymentUntenantedCommandV1 createDeploymentUntenantedCommandV1, CancellationToken cancellationToken)
        {
            log.Information($"Fetching project {createDeploymentUntenantedCommandV1.ProjectName}");
            var project = (await mediator.Request(new GetProjectByNameRequest(createDeploymentUntenantedCommandV1.ProjectName), cancellationToken)).Resource;
            
            var parser = new OctopusVersionParser();
            var semanticVersion = parser.Parse(createDeploymentUntenantedCommandV1.ReleaseVersion);

            log.Information($"Fetching release {createDeploymentUntenantedCommandV1.ReleaseVersion}");
            var release = await GetRelease( createDeploymentUntenantedCommandV1.ProjectName,semanticVersion, cancellationToken);

            // A missing flag (null) behaves like false, so the snapshot is only updated when the
            // caller explicitly sends true.
            if (createDeploymentUntenantedCommandV1.UpdateVariableSnapshot ?? false)
            {
                log.Information("Updating the release variable snapshot with variables from the project");
                // The update's returned resource replaces the local release. A null release sends
                // a null id through release?.Id.
                release = (await mediator.Do(new UpdateReleaseVariablesSnapshotCommandV1(release?.Id), cancellationToken)).Resource;
            }

            // The response holds one DeploymentServerTask per created deployment, taken from the
            // deployment's Id and TaskId, in factory order.
            return new CreateDeploymentUntenantedResponseV1((await DeployRelease(createDeploymentUntenantedCommandV1, project,
                        release?.Id, cancellationToken)).Select(deployment =>  new DeploymentServerTask(deployment.Id, deployment.TaskId))
                    .ToArray());
        }

        async Task<ReleaseResource> GetRelease(ProjectName projectName, IVersion releaseVersion, CancellationToken cancellationToken)
        {
            var projectReleaseResponse = await mediator.Request(
                new GetProjectReleaseByVersionRequest(projectName, releaseVersion),
                cancellationToken);

            return projectReleaseResponse.Resource;
        }

        /// <summary>
        /// A new factory is created per call. It receives the command, the looked-up project and
        /// the release id, which may be null.
        /// </summary>
        async Task<IReadOnlyList<DeploymentResource>> DeployRelease(CreateDeploymentUntenantedCommandV1 untenantedCommandV1, ProjectResource project, ReleaseId releaseId, CancellationToken cancellationToken)
        {
            return await new UntenantedDeploymentFactory(mediator, log)
                    .DeployRelease(untenantedCommandV1, project, releaseId, cancellationToken);
        }
    }
}
