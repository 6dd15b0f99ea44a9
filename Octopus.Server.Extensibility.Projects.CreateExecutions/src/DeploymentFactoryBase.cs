/*
 * Turns user-supplied machine, deployment-freeze and tenant names into resolved IDs and resources,
 * then builds and sends a deployment command through the mediator. GetSpecificMachines,
 * GetExcludedMachines and GetTenants produce the ID collections and tenant list that
 * CreateDeploymentTask takes as parameters. CreateDeploymentTask asks for a deployment preview,
 * maps skip-step names and prompted variables onto it, and passes the command to CreateDeployment.
 * CreateDeployment then sends either a plain deployment command or a freeze-override command. The
 * only state shared between calls is the injected mediator and logger, which are set once in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentFreeze;
using Octopus.Server.MessageContracts.Features.Forms;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Deployments;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.TagSets;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Shared.Util;
using Serilog;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions
{
    /// <summary>
    /// Abstract base holding name-to-ID resolution and deployment creation. Every mediator call
    /// passes the caller's cancellation token through.
    /// </summary>
    abstract class DeploymentFactoryBase
    {
        protected DeploymentFactoryBase(IMediator mediator, ILogger log)
        {
            Mediator = mediator;
            Log = log;
        }

        protected IMediator Mediator { get; }
        protected ILogger Log { get; }

        /// <summary>
        /// Resolves the requested machine names to IDs. A null or empty input returns an empty
        /// collection without calling the mediator, and any name that cannot be resolved makes the
        /// whole call throw.
        /// </summary>
        protected async Task<ReferenceCollection> GetSpecificMachines(ReferenceCollection? specificMachineNames, CancellationToken cancellationToken)
        {
            var specificMachineIds = new ReferenceCollection();

            // The `== true` comparison treats a null collection the same as an empty one.
            if (specificMachineNames?.Any() == true)
            {
                var response = await Mediator.Request<GetMachinesByNamesRequest, GetMachinesByNamesResponse>(new GetMachinesByNamesRequest(specificMachineNames.ToArray()), cancellationToken);
                var show = response.Machines;

                // Set difference ignoring case, so a requested "web01" matches a returned "WEB01".
                // Duplicate requested names collapse. Example: requested ["web01","DB01"] with
                // only "WEB01" returned gives missing ["DB01"].
                var missing = specificMachineNames.Except(
                    show.Select(m => m.Name),
                    StringComparer.OrdinalIgnoreCase).ToList();
                // The error is logged before throwing, so the message also reaches the task log
                // and not only the caller.
                if (missing.Any())
                {
                    var message = "The following specific machines could not be found: " + string.Join(",", missing);
                    Log.Error(message);
                    throw new InvalidOperationException(message);
                }

                // The IDs come from the machines the lookup returned, not from the input, so the
                // result holds IDs rather than names.
                specificMachineIds.AddRange(show.Select(m => m.Id));
            }

            return specificMachineIds;
        }

        /// <summary>
        /// Works like GetSpecificMachines, but unknown excluded machines are only logged at verbose
        /// level and dropped. Excluding a machine that does not exist does not stop the deployment.
        /// </summary>
        protected async Task<ReferenceCollection> GetExcludedMachines(ReferenceCollection? excludedMachineNames, CancellationToken cancellationToken)
        {
            var excludedMachineIds = new ReferenceCollection();

            if (excludedMachineNames?.Any() == true)
            {
                var response = await Mediator.Request<GetMachinesByNamesRequest, GetMachinesByNamesResponse>(new GetMachinesByNamesRequest(excludedMachineNames.ToArray()), cancellationToken);
                var show = response.Machines;

                var missing = excludedMachineNames.Except(
                    show.Select(m => m.Name),
                    StringComparer.OrdinalIgnoreCase).ToList();

                if (missing.Any())
                {
                    Log.Verbose("The following excluded machines could not be found: " + string.Join(",", missing));
                }

                excludedMachineIds.AddRange(show.Select(m => m.Id));
            }

            return excludedMachineIds;
        }

        /// <summary>
        /// Resolves freeze names to freeze IDs, with the same ignore-case matching as the machine
        /// lookups. Unknown names are logged verbosely and skipped. The input must not be null,
        /// because Any() is called on it directly.
        /// </summary>
        protected async Task<ReferenceCollection<DeploymentFreezeId>> GetDeploymentFreezes(ReferenceCollection deploymentFreezeNames, CancellationToken cancellationToken)
        {
            var deploymentFreezeIds = new ReferenceCollection<DeploymentFreezeId>();

            if (deploymentFreezeNames.Any())
            {
                var response = await Mediator.Request<GetDeploymentFreezesByNamesRequest, GetDeploymentFreezesByNamesResponse>(new GetDeploymentFreezesByNamesRequest(deploymentFreezeNames.ToArray()), cancellationToken);
                var show = response.DeploymentFreezes;

                var missing = deploymentFreezeNames.Except(
                    show.Select(m => m.Name),
                    StringComparer.OrdinalIgnoreCase).ToList();

                if (missing.Any())
                {
                    Log.Verbose("The following deployment freezes could not be found: " + string.Join(",", missing));
                }
                deploymentFreezeIds.AddRange(show.Select(m => m.Id));
            }

            return deploymentFreezeIds;
        }

        /// <summary>
        /// Builds one deployment for a single environment, and optionally for a single tenant, from
        /// a server-side preview. It throws ArgumentException when a required prompted variable has
        /// no usable value. Freeze names and the override reason are passed on unchanged to
        /// CreateDeployment.
        /// </summary>
        protected async Task<DeploymentResource> CreateDeploymentTask(
            ProjectResource project,
            ReleaseId releaseId,
            DeploymentPromotionTarget promotionTarget,
            ReferenceCollection specificMachineIds,
            ReferenceCollection excludedMachineIds,
            Dictionary<string, string> variables,
            bool forcePackageDownload,
            string releaseVersion,
            ReferenceCollection? skipStepNames,
            bool? useGuidedFailure,
            bool? forcePackageRedeployment,
            PriorityModeValue priority,
            DateTimeOffset? runAt,
            DateTimeOffset? noRunAfter,
            ReferenceCollection freezeNames,
            string? freezeOverrideReason,
            CancellationToken cancellationToken,
            TenantResource? tenant = null)
        {
            // The preview supplies the steps that would run, the prompted-variable form and the
            // default guided-failure setting. Every later step depends on it.
            var getPreview = new GetPreviewRequest(releaseId, promotionTarget.Id);
            // The tenant is part of the preview request because tenanted previews can differ per
            // tenant. Without a tenant the ID stays null.
            getPreview.TenantId = tenant?.Id.ToTenantId();
            var previewResponse = await Mediator.Request<GetPreviewRequest, GetPreviewResponse>(getPreview, cancellationToken);

            var preview = previewResponse.Resource;

            // Holds action IDs, not names; names that match no previewed step are left out.
            var skipped = new ReferenceCollection();
            if (skipStepNames?.Any() == true)
            {
                foreach (var step in skipStepNames)
                {
                    // Matches the action name ignoring case under the current culture.
                    // SingleOrDefault throws if two previewed steps share the name when case is
                    // ignored.
                    var previewStep = preview.StepsToExecute
                        .SingleOrDefault(s => string.Equals(s.ActionName, step, StringComparison.CurrentCultureIgnoreCase));
                    // An unknown step name is a warning, not an error, so the deployment still
                    // goes ahead without skipping it.
                    if (previewStep == null)
                    {
                        Log.Warning(
                            "No step/action named '{Step:l}' could be found when deploying to environment '{Environment:l}', so the step cannot be skipped.",
                            step, promotionTarget.Name);
                        continue;
                    }

                    Log.Verbose("Skipping step: {Step:l}", previewStep.ActionName);
                    skipped.Add(previewStep.ActionId);
                }
            }

            var form = preview.Form;

            // The form is only filled in when it has both elements and a values dictionary.
            // Otherwise no prompted-variable check takes place at all.
            if (form != null && form.Elements != null && form.Values != null)
            {
                foreach (var element in preview.Form.Elements)
                {
                    //Validate that any required prompted variables are provided and set their values on the form.
                    if (element.Control is not VariableValue x)
                    {
                        continue;
                    }

                    // The variable is looked up by its label first and then by its name. Example:
                    // a prompt labelled "DB Password" named "DbPassword" is satisfied by either
                    // key. A missing key yields null.
                    var value = variables.GetValueOrDefault(x.Label) ?? variables.GetValueOrDefault(x.Name);

                    // Null, empty and whitespace-only values all count as missing, but only for
                    // required prompts. An optional prompt keeps its blank or null value.
                    if (string.IsNullOrWhiteSpace(value) && element.IsValueRequired)
                    {
                        throw new ArgumentException("Please provide a variable for the prompted value " + x.Label);
                    }

                    // Writes into the preview's own form values. These are the same values that
                    // later become the command's FormValues.
                    form.Values[element.Name] = value;
                }
            }

            // Steps with no applicable machines are only reported. They do not block creating the
            // deployment.
            var previewSkippedSteps = preview.StepsToExecute.Where(previewStep => previewStep.HasNoApplicableMachines);
            foreach (var step in previewSkippedSteps)
            {
                Log.Warning("Warning: there are no applicable machines roles used by step {Step:l}", step.ActionName);
            }

            // UseGuidedFailure falls back to the preview's default when the caller passed null.
            // ForcePackageRedeployment falls back to false. FormValues comes from the same form
            // object changed above.
            var command = new CreateDeploymentCommand
            {
                TenantId = tenant?.Id.ToTenantId(),
                EnvironmentId = promotionTarget.Id,
                SkipActions = skipped,
                ReleaseId = releaseId,
                ForcePackageDownload = forcePackageDownload,
                UseGuidedFailure = useGuidedFailure ?? preview.UseGuidedFailureModeByDefault,
                SpecificMachineIds = specificMachineIds,
                ExcludedMachineIds = excludedMachineIds,
                ForcePackageRedeployment = forcePackageRedeployment ?? false,
                Priority = priority,
                FormValues = (preview.Form ?? new Form()).Values,
                QueueTime = runAt,
                QueueTimeExpiry = noRunAfter
            };

            // Sending the command is left to CreateDeployment, which picks the command type based
            // on whether any freeze names were given.
            var deployment = await CreateDeployment(project, freezeNames, freezeOverrideReason, command, cancellationToken);
            // The guided-failure flag in the log comes from the created deployment, not the
            // request, so it shows the value that was actually applied.
            Log.Information("Deploying {0} {1} to: {2} {3}(Guided Failure: {4})",
                project.Name, releaseVersion, promotionTarget.Name, tenant is null ? string.Empty : $"for {tenant.Name} ",
                deployment.UseGuidedFailure ? "Enabled" : "Not Enabled");
            return deployment;
        }

        /// <summary>
        /// With no freeze names, this sends CreateDeploymentCommand. Otherwise it wraps that
        /// command in a freeze-override command scoped to the project's space, with the resolved
        /// freeze IDs and the reason.
        /// </summary>
        private async Task<DeploymentResource> CreateDeployment(
            ProjectResource project,
            ReferenceCollection freezeNames,
            string? freezeOverrideReason,
            CreateDeploymentCommand deploymentCommand,
            CancellationToken cancellationToken)
        {
            if (!freezeNames.Any())
            {
                var deploymentResponse = await Mediator.Do<CreateDeploymentCommand, CreateDeploymentResponse>(deploymentCommand, cancellationToken);
                return deploymentResponse.Deployment;
            }
            else
            {
                // A reason is checked before any freeze lookup runs, so a null or empty reason
                // fails without calling the mediator.
                if (string.IsNullOrEmpty(freezeOverrideReason))
                {
                    throw new ArgumentException("Deployment Freeze Override Reason must not be empty or whitespace.");
                }
                // Freeze names that cannot be found are dropped by GetDeploymentFreezes, so the
                // override may list fewer freezes than were requested.
                var deploymentFreezeIds = await GetDeploymentFreezes(freezeNames, cancellationToken);
                var command = new CreateDeploymentFreezeOverrideCommand(project.SpaceId, deploymentCommand, deploymentFreezeIds, freezeOverrideReason);
                var commandResponse = await Mediator.Do<CreateDeploymentFreezeOverrideCommand, CreateDeploymentFreezeOverrideResponse>(command, cancellationToken);
                return commandResponse.Deployment;
            }
        }

        /// <summary>
        /// Works out the enabled tenants to deploy to. Input can be explicit names, a "*" wildcard,
        /// tags, or names plus tags. With neither names nor tags it returns an empty list.
        /// Otherwise it throws if no enabled tenant remains.
        /// </summary>
        public async Task<List<TenantResource>> GetTenants(ProjectResource project, string environmentName, DeploymentTemplateResource releaseTemplate, string releaseVersion, TenantName[]? tenantNames, TagCanonicalIdOrName[]? tenantTags, CancellationToken cancellationToken)
        {
            // An empty result here means an untenanted deployment, not an error. The "no tenants
            // available" check below is never reached on this path.
            if (tenantNames == null || tenantNames.Any() == false)
            {
                if (tenantTags == null || tenantTags.Any() == false)
                {
                    return new();
                }
            }

            var deployableTenants = new List<TenantResource>();
            // A "*" anywhere among the names switches to wildcard mode. Any other names given with
            // it are ignored.
            if (tenantNames != null && tenantNames.Any(x => x.Value == "*"))
            {
                //If they use the asterisk to get all deployable tenants, find the ones who will be able to do so.
                var deployableForProject = releaseTemplate.TenantPromotions
                    .Where(tp => tp.PromoteTo.Any(promo => promo.Name.Equals(environmentName, StringComparison.OrdinalIgnoreCase)))
                    .Select(tp => tp.Id.ToTenantId()).ToArray();
                // In wildcard mode, tenants are chosen by whether the release template lets them
                // promote to the environment, compared by name ignoring case. No
                // project-connection check is made on this path.
                var tenantsResponse = await Mediator.Request<GetTenantsByIdsRequest, GetTenantsByIdsResponse>(new GetTenantsByIdsRequest(deployableForProject), cancellationToken);
                deployableTenants.AddRange(tenantsResponse.Resources);

                Log.Information("Found {NumberOfTenants} Tenants who can deploy {Project:l} {Version:l} to {Environment:l}", deployableTenants.Count, project.Name, releaseVersion, environmentName);
            }
            else if (tenantNames != null && tenantNames.Any())
            {
                //A user can request a deployment to both a tenant and their tags.
                var requestedTenants = await Mediator.Request<GetTenantsByNamesRequest, GetTenantsByNamesResponse>(new GetTenantsByNamesRequest(tenantNames), cancellationToken);
                // Returned tenants are checked next. Any name the lookup does not return is not
                // reported by the checks below.
                deployableTenants.AddRange(requestedTenants.Resources);

                //Ensure the tenants requested are connected to the project.
                var disconnectedTenants = deployableTenants
                    .Where(dt => !dt.ProjectEnvironments.ContainsKey(project.Id.ToProjectId()))
                    .Select(dt => $"'{dt.Name}'")
                    .ToList();

                // A single tenant that is not connected to the project fails the whole request.
                // Other tenants in the request are not deployed either.
                if (disconnectedTenants.Any())
                {
                    throw new InvalidOperationException($"Release '{releaseVersion}' of project '{project.Name}' cannot be deployed for tenant{(disconnectedTenants.Count == 1 ? "" : "s")} {string.Join(" or ", disconnectedTenants)}. This may be because either a) {(disconnectedTenants.Count == 1 ? "it is" : "they are")} not connected to this project, or b) you do not have permission to deploy {(disconnectedTenants.Count == 1 ? "it" : "them")} to this project.");
                }

                //Ensure that the tenants are able to promote to the environment.
                var tenantsUnableToDeploy = deployableTenants
                    .Where(dt =>
                    {
                        // A tenant absent from the template's promotions counts as unable to
                        // deploy, just like one whose promotions leave out the environment.
                        var releaseTenant = releaseTemplate.TenantPromotions.FirstOrDefault(tp => tp.Id == dt.Id);
                        return releaseTenant == null || releaseTenant.PromoteTo.Any(tdt => tdt.Name.Equals(environmentName, StringComparison.OrdinalIgnoreCase)) == false;
                    })
                    .Select(dt => $"'{dt.Name}'")
                    .ToList();

                // As with the connection check, one tenant that cannot promote rejects the whole
                // request.
                if (tenantsUnableToDeploy.Any())
                {
                    throw new InvalidOperationException($"Release '{releaseVersion}' of project '{project.Name}' cannot be deployed for tenant{(tenantsUnableToDeploy.Count == 1 ? "" : "s")} {string.Join(" or ", tenantsUnableToDeploy)} to environment '{environmentName}'. This may be because a) the tenant{(tenantsUnableToDeploy.Count == 1 ? "" : "s")} {(tenantsUnableToDeploy.Count == 1 ? "is" : "are")} not connected to this environment, b) the environment does not exist or is misspelled, c) The lifecycle has not reached this phase, possibly due to previous deployment failure,  d) you don't have permission to deploy to this environment, e) the environment is not in the list of environments defined by the lifecycle, or f) {(tenantsUnableToDeploy.Count == 1 ? "it is" : "they are")} unable to deploy to this channel.");
                }
            }

            // Tags are ignored in wildcard mode. Otherwise tag matches are added to the explicitly
            // named tenants.
            if (!(tenantNames != null && tenantNames.Any(x => x.Value == "*")) && tenantTags != null && tenantTags.Any())
            {
                //Find all tenants for the requested tags.
                var tenantsForTags = await Mediator.Request<GetTenantsByTagsRequestV1, GetTenantsByTagsResponseV1>(new GetTenantsByTagsRequestV1(tenantTags.ToArray()), cancellationToken);
                //Find tenants who are able to promote to the environment.
                var tenantsWhoCanOrCanBeExcludedFromPromoting = tenantsForTags.Resources.Where(dt =>
                    {
                        // Unlike explicit names, a tag-matched tenant that cannot promote to the
                        // environment is silently skipped rather than causing an error.
                        var releaseTenant = releaseTemplate.TenantPromotions.FirstOrDefault(tp => tp.Id == dt.Id);
                        return releaseTenant != null && releaseTenant.PromoteTo.Any(tdt => tdt.Name.Equals(environmentName, StringComparison.OrdinalIgnoreCase));
                    })
                    //If the tenant is already in the list of tenants, we don't want to add it again.
                    .Where(tenant => deployableTenants.All(deployable => deployable.Id != tenant.Id));

                // Tenants already found by name are skipped. Example: names ["A"] and a tag
                // matching A and B adds only B, if B can promote.
                deployableTenants.AddRange(tenantsWhoCanOrCanBeExcludedFromPromoting);
            }

            // The check counts only enabled tenants. A list holding only disabled tenants, or no
            // tenants at all, throws.
            if (deployableTenants.Any(t => !t.IsDisabled) == false)
            {
                throw new InvalidOperationException($"No tenants are available to be deployed for release '{releaseVersion}' of project '{project.Name}' to environment '{environmentName}'.  This may be because a) No tenants matched the tags provided b) The tenants that do match are not connected to this project or environment, c) The tenants that do match are not yet able to release to this lifecycle phase, or d) you do not have the appropriate deployment permissions.");
            }

            // Disabled tenants are dropped here; a request that matches only disabled tenants
            // has already thrown above.
            return deployableTenants.Where(t => !t.IsDisabled).ToList();
        }

        /// <summary>
        /// Logs how long until a scheduled start, measured from the current UTC time. Nothing is
        /// logged for an immediate deployment.
        /// </summary>
        protected void LogScheduledDeployment(DateTimeOffset? runAt)
        {
            if (runAt == null) return;

            // Subtracting DateTimeOffset values compares instants, so the offset of runAt does not
            // affect the duration.
            var now = DateTimeOffset.UtcNow;
            Log.Information("Deployment will be scheduled to start in: {Duration:l}", (runAt.Value - now).FriendlyDuration());
        }
    }
}
