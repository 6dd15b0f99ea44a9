/*
 * Creates one deployment per matching tenant for a release being promoted to a single environment.
 * It parses the release version, then loads the target environment and the release's deployment
 * template through the mediator. Tenants are chosen from explicit names and tag filters by the
 * base class's GetTenants, and specific and excluded machine names are resolved to ids once. For
 * each tenant, its own promotion target for that environment is looked up in the template and
 * passed to the base class's CreateDeploymentTask with the command's options and the tenant.
 */
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Deployments;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Server.MessageContracts.Features.TagSets;
using Octopus.Versioning.Octopus;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Serilog;
using PromotionTarget = Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments.DeploymentPromotionTarget;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions;

internal class TenantedDeploymentFactory : DeploymentFactoryBase
{
    public TenantedDeploymentFactory(
        IMediator mediator,
        ILogger log) : base(mediator, log)
    {
    }

    public async Task<IReadOnlyList<DeploymentResource>> DeployRelease(
        CreateDeploymentTenantedCommandV1 tenantedCommandV1,
        ProjectResource project, 
        ReleaseId releaseId,
        CancellationToken cancellationToken)
    {
        // The parsed version, not the raw string, keys the template request below; the raw string
        // is still passed on for tenant lookup and task creation.
        var releaseVersion = new OctopusVersionParser().Parse(tenantedCommandV1.ReleaseVersion);
        DeploymentEnvironmentName environmentPromotingTo = tenantedCommandV1.EnvironmentName;
        var environment = (await Mediator.Request(new GetDeploymentEnvironmentByNameRequest(environmentPromotingTo), cancellationToken)).Resource;
        var releaseTemplate = (await Mediator.Request(new GetTemplateRequest(tenantedCommandV1.ProjectName, releaseVersion), cancellationToken)).DeploymentTemplate;

        // Each tag is reduced to its canonical id or name before tenant filtering; when TenantTags
        // is null, null is passed instead of an empty array.
        var deploymentTenants = await GetTenants(project, environment.Name, releaseTemplate, tenantedCommandV1.ReleaseVersion, tenantedCommandV1.Tenants,
            tenantedCommandV1.TenantTags?.Select(tag => tag.Value.ToTagCanonicalIdOrName()).ToArray(), cancellationToken);

        // Resolved once here and shared by every tenant's deployment rather than looked up per
        // tenant.
        var specificMachineIds = await GetSpecificMachines(tenantedCommandV1.SpecificMachineNames, cancellationToken).ConfigureAwait(false);
        var excludedMachineIds = await GetExcludedMachines(tenantedCommandV1.ExcludedMachineNames, cancellationToken).ConfigureAwait(false);

        LogScheduledDeployment(tenantedCommandV1.RunAt);

        var deployments = new List<DeploymentResource>();
        foreach (var tenant in deploymentTenants)
        {
            // First throws when the template has no promotion entry for the tenant, or the tenant
            // has no target named like the environment; names are compared ignoring case, so
            // "production" matches "Production".
            var promoteTo = releaseTemplate.TenantPromotions
                .First(t => t.Id == tenant.Id).PromoteTo
                .First(tt => tt.Name.Equals(environment.Name, StringComparison.OrdinalIgnoreCase));

            // Passing the tenant makes each task tenant-scoped, and an unset ForcePackageDownload
            // becomes false.
            var promotingTenants = await CreateDeploymentTask(project, releaseId, promoteTo, specificMachineIds, excludedMachineIds,
                tenantedCommandV1.Variables, tenantedCommandV1.ForcePackageDownload.GetValueOrDefault(),
                tenantedCommandV1.ReleaseVersion, tenantedCommandV1.SkipStepNames, tenantedCommandV1.UseGuidedFailure, tenantedCommandV1.ForcePackageRedeployment,
                tenantedCommandV1.Priority, tenantedCommandV1.RunAt, tenantedCommandV1.NoRunAfter, tenantedCommandV1.DeploymentFreezeNames, tenantedCommandV1.DeploymentFreezeOverrideReason, cancellationToken, tenant);

            deployments.Add(promotingTenants);
        }

        // If no tenants were found, the loop never runs and the list comes back empty.
        return deployments;
    }
}
