/*
 * Creates one untenanted deployment per environment a release is being promoted to. The requested
 * environment names are sent to the mediator together with the project name and the parsed release
 * version. The names are then checked against the promotion targets that come back, and any name
 * with no matching target fails the whole request before any machine lookup or deployment is made.
 * Every returned target then becomes a deployment through the base class's CreateDeploymentTask,
 * with no tenant.
 */
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Deployments;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Versioning.Octopus;
using System.Linq;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Serilog;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions;

internal class UntenantedDeploymentFactory : DeploymentFactoryBase
{
    public UntenantedDeploymentFactory(
        IMediator mediator,
        ILogger log) : base(mediator, log)
    {
    }

    public async Task<IReadOnlyList<DeploymentResource>> DeployRelease(
        CreateDeploymentUntenantedCommandV1 untenantedCommandV1,
        ProjectResource project,
        ReleaseId releaseId,
        CancellationToken cancellationToken)
    {
        // With no environment names, an empty list is returned before any version parsing or
        // mediator request.
        if (untenantedCommandV1.EnvironmentNames.Length == 0)
            return new List<DeploymentResource>();

        var releaseVersion = new OctopusVersionParser().Parse(untenantedCommandV1.ReleaseVersion);

        // All named environments are requested in one call; the targets that come back are the
        // ones this release can be promoted to.
        var promotingEnvironments = await Mediator.Request(new GetDeploymentPromotionTargetsRequestV1(untenantedCommandV1.EnvironmentNames, untenantedCommandV1.ProjectName, releaseVersion), cancellationToken);

        // A name is invalid when no returned target has the same name, ignoring case; asking for
        // Test and Prod when only Test comes back leaves Prod as the one invalid name.
        var invalidEnvs = untenantedCommandV1.EnvironmentNames.Where(e => promotingEnvironments.PromotionTargets.FirstOrDefault(p => string.Equals(p.Name, e.Value, StringComparison.OrdinalIgnoreCase)) == null).ToList();
        if (invalidEnvs.Count > 0)
        {
            // The message switches between singular and plural wording, quoting each invalid name,
            // so a partly valid request fails with no deployment created.
            throw new InvalidOperationException($"Release '{untenantedCommandV1.ReleaseVersion}' of project '{project.Name}' cannot be deployed to {(invalidEnvs.Count == 1 ? "environment '" + invalidEnvs[0] + "' because the environment is" : "environments " + string.Join(", ", invalidEnvs.Select(e => $"'{e}'")) + " because the environments are")} not in the list of environments that this release can be deployed to. This may be because a) the environment does not exist or is misspelled, b) The lifecycle has not reached this phase, possibly due to previous deployment failure, c) you don't have permission to deploy to this environment, or d) the environment is not in the list of environments defined by the lifecycle.");
        }

        LogScheduledDeployment(untenantedCommandV1.RunAt);

        // Machine names are resolved only after validation, so an invalid environment fails
        // without these lookups.
        var specificMachineIds = await GetSpecificMachines(untenantedCommandV1.SpecificMachineNames, cancellationToken);
        var excludedMachineIds = await GetExcludedMachines(untenantedCommandV1.ExcludedMachineNames, cancellationToken);

        var deployments = new List<DeploymentResource>();
        // The loop goes over the returned targets, not the requested names, and passes a null
        // tenant to keep each deployment untenanted.
        foreach (var promoteTo in promotingEnvironments.PromotionTargets)
        {
            // An unset ForcePackageDownload becomes false; the other options pass through
            // unchanged.
            var DeploymentResourcese = await CreateDeploymentTask(project, releaseId, promoteTo, specificMachineIds, excludedMachineIds, untenantedCommandV1.Variables, 
                untenantedCommandV1.ForcePackageDownload.GetValueOrDefault(), untenantedCommandV1.ReleaseVersion,untenantedCommandV1.SkipStepNames, untenantedCommandV1.UseGuidedFailure, untenantedCommandV1.ForcePackageRedeployment,
                untenantedCommandV1.Priority, untenantedCommandV1.RunAt, untenantedCommandV1.NoRunAfter, untenantedCommandV1.DeploymentFreezeNames, untenantedCommandV1.DeploymentFreezeOverrideReason, cancellationToken, null);

            deployments.Add(DeploymentResourcese);
        }

        // The result holds one deployment per promotion target, in the order the mediator returned
        // them.
        return deployments;
    }

}
