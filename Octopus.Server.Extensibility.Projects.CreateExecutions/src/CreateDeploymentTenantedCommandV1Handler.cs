/*
 * Creates deployments of an existing release for a tenanted request. Handle looks up the project
 * by name and parses the release version string. It then fetches that release and, if asked,
 * refreshes its variable snapshot. It passes the project and release id to
 * TenantedDeploymentFactory and returns one deployment id and task id pair for each deployment it
 * creates. Every lookup and command goes through the injected mediator, with the caller's
 * cancellation token passed along.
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
    public class CreateDeploymentTenantedCommandV1Handler : IHandleCommand<CreateDeploymentTenantedCommandV1, CreateDeploymentTenantedResponseV1>
    {
        readonly IMediator mediator;
        readonly ILogger log;
        public CreateDeploymentTenantedCommandV1Handler(IMediator mediator, ILogger log)
        {
            this.mediator = mediator;
            this.log = log;
        }

        /// <summary>
        /// Steps run in order: project, version, release, optional snapshot update, deploy. The
        /// deployment uses the release as it stands after any snapshot update.
        /// </summary>
        public async Task<CreateDeploymentTenantedResponseV1> Handle(CreateDeploymentTenantedCommandV1 createDeploymentTenantedCommandV1, CancellationToken cancellationToken)
        {
            log.Information($"Fetching project {createDeploymentTenantedCommandV1.ProjectName}");
            var project = (await mediator.Request(new GetProjectByNameRequest(createDeploymentTenantedCommandV1.ProjectName), cancellationToken)).Resource;
            
            var parser = new OctopusVersionParser();
            // The version string is parsed before any release lookup, so the lookup receives an
            // IVersion and not raw text.
            var semanticVersion = parser.Parse(createDeploymentTenantedCommandV1.ReleaseVersion);

            log.Information($"Fetching release {createDeploymentTenantedCommandV1.ReleaseVersion}");
            var release = await GetRelease( createDeploymentTenantedCommandV1.ProjectName,semanticVersion, cancellationToken);

            // A null UpdateVariableSnapshot counts as false, so the snapshot is left as it is
            // unless the caller sends true.
            if (createDeploymentTenantedCommandV1.UpdateVariableSnapshot ?? false)
            {
                log.Information("Updating the release variable snapshot with variables from the project");
                // The release is replaced by the resource returned from the update, so later steps
                // see the refreshed release. If no release came back, release?.Id passes a null
                // id.
                release = (await mediator.Do(new UpdateReleaseVariablesSnapshotCommandV1(release?.Id), cancellationToken)).Resource;
            }
            
            // Each DeploymentResource becomes a DeploymentServerTask of its Id and TaskId. For
            // example, two tenant deployments give a two-element array in the same order the
            // factory returned them.
            return new CreateDeploymentTenantedResponseV1((await DeployRelease(createDeploymentTenantedCommandV1, project,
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
        /// A new factory is built on each call and shares this handler's mediator and logger.
        /// </summary>
        async Task<IReadOnlyList<DeploymentResource>> DeployRelease(CreateDeploymentTenantedCommandV1 tenantedCommandV1, ProjectResource project, ReleaseId releaseId, CancellationToken cancellationToken)
        {
            return await new TenantedDeploymentFactory(mediator, log)
                    .DeployRelease(tenantedCommandV1, project, releaseId, cancellationToken);
        }
    }
}
