/*
 * Builds a partial export of selected projects, drawing each kind of document from a read-only
 * query executor and narrowing it to what those projects use. The constructor eagerly loads the
 * projects, their releases, runbooks and runbook snapshots and logs the plan. The remaining
 * collections are Lazy values that load once, on first access, and may read one another. For
 * example, deployments read deployment targets, which read process steps, environments and
 * tenants. The public getters hand these arrays to the exporter, and for every exported space
 * other than the default one they also add a default worker pool, feeds, lifecycle, project group,
 * team and role where none is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.BuiltInFeed;
using Octopus.Core.BuiltInReleaseFeed;
using Octopus.Core.Extensions;
using Octopus.Core.Model;
using Octopus.Core.Model.Accounts.Spaces;
using Octopus.Core.Model.Configuration;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Events;
using Octopus.Core.Model.Feeds;
using Octopus.Core.Model.Installation;
using Octopus.Core.Model.Lifecycles;
using Octopus.Core.Model.Machines;
using Octopus.Core.Model.Machines.DeploymentTargets;
using Octopus.Core.Model.Machines.Workers;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Smtp;
using Octopus.Core.Model.Spaces;
using Octopus.Core.Model.Subscriptions;
using Octopus.Core.Model.Tenants;
using Octopus.Core.Model.Users;
using Octopus.Core.Model.Variables;
using Octopus.Core.Model.WorkerPools;
using Octopus.Core.RelationalStorage;
using Octopus.CoreUtilities;
using Octopus.CoreUtilities.Extensions;
using Octopus.Diagnostics;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Feeds;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Teams;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Server.MessageContracts.Features.WorkerPools;
using Octopus.Shared;
using Octopus.Shared.Util;
using Octopus.TinyTypes;
using Octopus.Variables.Special;
using Octopus.Versioning;
using Octopus.Versioning.Octopus;

namespace Octopus.Migrator.Core.ExportProcess;

public partial class PartialExportDataSource : IExportDataSource
{
    /// <summary>
    /// Shared by every instance; LogPlan uses it to sort release versions.
    /// </summary>
    static readonly OctopusVersionParser OctopusVersionParser = new();

    readonly IRawReadQueryExecutor transaction;
    readonly PartialExporterConfiguration configuration;
    readonly ISystemLog systemLog;
    /// <summary>
    /// Loaded eagerly in the constructor; every other collection is derived from these projects and
    /// releases.
    /// </summary>
    readonly Project[] projects;
    readonly ProjectId[] projectIds;
    readonly Octopus.Core.Model.Projects.Release[] releases;
    readonly ReleaseId[] releaseIds;
    /// <summary>
    /// Each Lazy runs its factory once, on the first read of Value, and then caches the array for
    /// every later getter call.
    /// </summary>
    readonly Lazy<DeploymentStep[]> deploymentAndRunbookProcessSteps;
    readonly Lazy<Lifecycle[]> lifecycles;
    readonly Lazy<DeploymentTarget[]> deploymentTargets;
    readonly Lazy<StaticDeploymentEnvironment[]> environments;
    readonly Lazy<Deployment[]> deployments;
    readonly Lazy<Worker[]> workers;
    readonly Lazy<WorkerPool[]> workerPools;
    readonly Lazy<Octopus.Core.Model.Tenants.Tenant[]> tenants;
    readonly Lazy<Space[]> spaces;
    readonly Runbook[] runbooks;
    readonly RunbookSnapshot[] runbookSnapshots;

    public PartialExportDataSource(
        IRawReadQueryExecutor transaction,
        PartialExporterConfiguration configuration,
        ISystemLog systemLog)
    {
        this.transaction = transaction;
        this.configuration = configuration;
        this.systemLog = systemLog;

        // Projects are loaded first because releases, runbooks and every lazy loader filter by
        // them.
        projects = LoadAndValidateProjects(transaction, configuration.ProjectGroupNames, configuration.ProjectNames, systemLog);
        projectIds = projects.Select(p => p.Id.ToProjectId()).ToArray();
        releases = LoadAndValidateReleases(transaction, configuration.ReleaseRange, configuration.MinReleaseVersionToExport, configuration.MaxReleaseVersionToExport, projects, systemLog).ToArray();
        releaseIds = releases.Select(r => r.Id).ToArray();
        LogPlan(configuration, projects, releases, systemLog);
        // The Lazy objects are only created here, not evaluated, so their factories can read
        // runbooks and runbookSnapshots even though those are assigned a few lines later.
        deploymentAndRunbookProcessSteps = new Lazy<DeploymentStep[]>(LazyDeploymentAndRunbookProcessSteps);
        lifecycles = new Lazy<Lifecycle[]>(LazyLifecycles);
        deploymentTargets = new Lazy<DeploymentTarget[]>(LazyDeploymentTargets);
        environments = new Lazy<StaticDeploymentEnvironment[]>(LazyEnvironments);
        deployments = new Lazy<Deployment[]>(LazyDeployments);
        workers = new Lazy<Worker[]>(LazyWorkers);
        workerPools = new Lazy<WorkerPool[]>(LazyWorkerPools);
        tenants = new Lazy<Octopus.Core.Model.Tenants.Tenant[]>(LazyTenants);
        spaces = new Lazy<Space[]>(LazySpaces);
        runbooks = LoadAndValidateRunbooks(transaction, projects, systemLog).ToArray();
        // False is passed, so runbook snapshots are always loaded for every runbook found.
        runbookSnapshots = LoadAndValidateRunbookSnapshots(transaction, false, runbooks, systemLog).ToArray();
    }

    /// <summary>
    /// Selects projects from whole project groups plus individually named projects, sorts them by
    /// name, and fails if any of them sits in a private space.
    /// </summary>
    internal static Project[] LoadAndValidateProjects(IRawReadQueryExecutor transaction, IReadOnlyCollection<string> projectGroupNames, IReadOnlyCollection<string> projectNames, ISystemLog systemLog)
    {
        systemLog.Info("Looking for projects to export...");

        // An empty selection on both lists is treated as a caller error, not as an empty export.
        if (!projectGroupNames.Any() && !projectNames.Any()) throw new Exception("We expected at least one project group or project to be provided in the export configuration. Perhaps the command arguments were not validated correctly.");

        var groups = projectGroupNames.Any() ? LoadProjectGroups(projectGroupNames) : [];
        // Named projects already pulled in through a group are dropped before lookup. For example,
        // if group "Web" holds A and B and the names are [A, C], only C is queried, and A is not
        // reported as missing.
        var projectsToExport = projectNames.Any() ? LoadProjects(projectNames.Except(groups.Select(p => p.Name), StringComparer.OrdinalIgnoreCase).ToArray()) : [];
        var projects = groups.Concat(projectsToExport).OrderBy(p => p.Name).ToArray();
        var spaceIds = projects.Select(p => p.SpaceId.Value);
        // Every space that owns a selected project is checked, and the whole export stops if any
        // of them is private.
        var privateSpaces = transaction.Query<Space>().Where(s => spaceIds.Contains(s.Id) && s.IsPrivate).ToArray();
        if (privateSpaces.Any())
        {
            throw new InvalidOperationException($"Exporting and importing private spaces with Migrator is not supported. The following private spaces were found: {string.Join(", ", privateSpaces.Select(x => x.Name))}");
        }

        return projects;

        // Fails if any requested group name has no match. The not-found check compares names
        // case-insensitively, then each group's projects are queried one group at a time.
        IReadOnlyCollection<Project> LoadProjectGroups(IReadOnlyCollection<string> names)
        {
            var projectGroups = transaction.Query<ProjectGroup>().Where(g => names.Contains(g.Name)).ToArray();
            var namesNotFound = names.Except(projectGroups.Select(g => g.Name), StringComparer.OrdinalIgnoreCase).ToArray();
            if (namesNotFound.Any()) throw new ControlledFailureException("The following project groups were not found: " + namesNotFound.ToSingleQuotedCommaSeperated());
            return projectGroups.SelectMany(g => transaction.Query<Project>().Where(p => p.ProjectGroupId == g.Id).ToArray()).ToArray();
        }

        // Loads projects by exact name and raises a ControlledFailureException listing any names
        // that matched nothing.
        IReadOnlyCollection<Project> LoadProjects(IReadOnlyCollection<string> names)
        {
            var loadedProjects = transaction.Query<Project>().Where(p => names.Contains(p.Name)).ToArray();
            var namesNotFound = names.Except(loadedProjects.Select(g => g.Name), StringComparer.OrdinalIgnoreCase).ToArray();
            if (namesNotFound.Any()) throw new ControlledFailureException("The following projects were not found: " + namesNotFound.ToSingleQuotedCommaSeperated());
            return loadedProjects;
        }
    }

    /// <summary>
    /// Chooses which releases of the selected projects to export according to the configured range
    /// kind. Version comparisons run in memory, after ToList, on parsed Octopus versions.
    /// </summary>
    internal static IEnumerable<Octopus.Core.Model.Projects.Release> LoadAndValidateReleases(IRawReadQueryExecutor transaction, PartialExporterConfiguration.ReleaseRangeKind releaseRange, IVersion minVersionToExport, IVersion maxVersionToExport, Project[] projects, ISystemLog systemLog)
    {
        var projectIds = projects.Select(p => p.Id.ToProjectId()).ToList();
        systemLog.Info("Looking for releases to export...");
        switch (releaseRange)
        {
            case PartialExporterConfiguration.ReleaseRangeKind.None:
                // None exports no releases at all, so deployments keyed by release id will also be
                // empty.
                return [];
            case PartialExporterConfiguration.ReleaseRangeKind.All:
                return transaction.Query<Octopus.Core.Model.Projects.Release>().Where(x => projectIds.Contains(x.ProjectId)).ToList();
            case PartialExporterConfiguration.ReleaseRangeKind.SpecificVersion:
            {
                var allReleases = transaction.Query<Octopus.Core.Model.Projects.Release>().Where(x => projectIds.Contains(x.ProjectId))
                    .ToList()
                    .Select(r => new { Release = r, ReleaseVersion = VersionFactory.CreateOctopusVersion(r.Version) });

                // Only the minimum version is used here, and a release must compare equal to it.
                var releasesToExport = allReleases.Where(x => x.ReleaseVersion.CompareTo(minVersionToExport) == 0).Select(x => x.Release).ToArray();
                // The missing-release error is raised only for a single-project export. With
                // several projects an empty result is returned silently.
                if (projects.Length == 1 && releasesToExport.Length == 0)
                {
                    throw new ControlledFailureException($"Couldn't find a release of the project '{projects.Single().Name}' with the exact version '{minVersionToExport.OriginalString}'.");
                }

                return releasesToExport;
            }
            // Both bounds are inclusive. For min 1.0.0 and max 2.0.0, releases 1.0.0, 1.5.0 and
            // 2.0.0 are kept, and 2.0.1 is not.
            case PartialExporterConfiguration.ReleaseRangeKind.BetweenMinAndMaxVersion:
                return transaction.Query<Octopus.Core.Model.Projects.Release>().Where(r => projectIds.Contains(r.ProjectId))
                    .ToList()
                    .Select(r => new { Release = r, ReleaseVersion = VersionFactory.CreateOctopusVersion(r.Version) })
                    .Where(x => x.ReleaseVersion.CompareTo(minVersionToExport) >= 0 && x.ReleaseVersion.CompareTo(maxVersionToExport) <= 0)
                    .Select(x => x.Release)
                    .ToArray();
            default:
                throw new NotSupportedException("ReleaseRangeKind." + releaseRange + " is not supported yet.");
        }
    }

    /// <summary>
    /// Loads the snapshots of the given runbooks, querying them in blocks of at most 2000 runbook
    /// ids per query.
    /// </summary>
    internal static IEnumerable<RunbookSnapshot> LoadAndValidateRunbookSnapshots(IRawReadQueryExecutor transaction, bool ignoreRunbookSnapshots, Runbook[] runbooks, ISystemLog systemLog)
    {
        if (ignoreRunbookSnapshots) return new RunbookSnapshot[0];
        var batches = runbooks.Select(p => p.Id.ToLegacyStringId()).ToList().BatchWithBlockSize(2000).ToList();
        systemLog.Info("Looking for runbook snapshots to export...");
        return batches.SelectMany(batch => transaction.Query<RunbookSnapshot>().Where(r => batch.Contains(r.RunbookId))
            .ToList());
    }

    /// <summary>
    /// Loads every runbook owned by any of the given projects in a single query.
    /// </summary>
    internal static IEnumerable<Runbook> LoadAndValidateRunbooks(IRawReadQueryExecutor transaction, Project[] projects, ISystemLog systemLog)
    {
        var projectIds = projects.Select(p => p.Id.ToProjectId()).ToList();
        systemLog.Info("Looking for runbooks to export...");
        return transaction.Query<Runbook>().Where(book => projectIds.Contains(book.ProjectId))
            .ToList();
    }

    /// <summary>
    /// Writes the planned export to the log: project names, and unless history is ignored, each
    /// project's release count and versions.
    /// </summary>
    static void LogPlan(PartialExporterConfiguration configuration, Project[] projects, Octopus.Core.Model.Projects.Release[] releases, ISystemLog systemLog)
    {
        if (!projects.Any())
        {
            systemLog.Info("Nothing will be exported. That doesn't sound very helpful.");
            return;
        }

        // When history is ignored, the log lists only project names, even if releases were loaded.
        if (configuration.IgnoreHistory)
        {
            systemLog.Info($"Planning to export the following {projects.Length} {"project".Plural(projects.Length)} and the related documents you've decided to include, excluding historical documents:{Environment.NewLine}{projects.OrderBy(p => p.Name).Select(p => p.Name).NewLineSeparate()}");
            return;
        }

        systemLog.Info($"Planning to export the following {projects.Length} {"project".Plural(projects.Length)}, {releases.Length} {"release".Plural(releases.Length)}, and the related documents you've decided to include:{Environment.NewLine}{projects.OrderBy(p => p.Name).Select(p => p.Name + " " + GetReleasesLoggingString(p)).NewLineSeparate()}");

        string GetReleasesLoggingString(Project p)
        {
            var releasesForProject = releases.Where(r => r.ProjectId == p.Id.ToProjectId()).ToArray();
            // Versions are sorted by their parsed value, not as strings, so 1.10.0 is listed after
            // 1.9.0.
            return $"({releasesForProject.Length} {"release".Plural(releasesForProject.Length)}){(releasesForProject.Any() ? (Environment.NewLine + releasesForProject.OrderBy(r => OctopusVersionParser.Parse(r.Version)).Select(r => "  - " + r.Version).NewLineSeparate()) : string.Empty)}";
        }
    }

    /// <summary>
    /// Collects the steps of every process an exported document can reference. These come from the
    /// live deployment process of each project and the process snapshot of each release. They also
    /// come from each runbook's process and each snapshot's frozen process. Worker pools,
    /// deployment targets, action templates and feeds are all found from these steps.
    /// </summary>
    DeploymentStep[] LazyDeploymentAndRunbookProcessSteps()
    {
        systemLog.Info("Loading deployment and runbook processes...");

        // A project's deployment process id is derived from the project id, not read from a stored
        // field.
        var deploymentProcessIdsFromProjects = projects.Select(p => DeploymentProcessDatabaseId.DeriveFromProjectId(p.Id.ToProjectId()));
        var deploymentProcessIdsFromReleases = releases.Select(r => r.ProjectDeploymentProcessSnapshotId);
        var deploymentProcessIds = deploymentProcessIdsFromProjects.Concat(deploymentProcessIdsFromReleases);

        var runbookProcessIdsFromProjects = runbooks.Select(r => new RunbookProcessDatabaseId(r.RunbookProcessId));

        var runbookProcessIdsFromSnapshots = runbookSnapshots.Select(r => r.FrozenRunbookProcessId);
        var runbookProcessIds = runbookProcessIdsFromProjects.Concat(runbookProcessIdsFromSnapshots);

        systemLog.Info("Retrieving deployment and runbook process steps...");

        var deploymentSteps = transaction.LoadMany<DeploymentProcess, DeploymentProcessIdentifier>(deploymentProcessIds).SelectMany(dp => dp.Steps);
        var runbookSteps = transaction.LoadMany<RunbookProcess, RunbookProcessIdentifier>(runbookProcessIds).SelectMany(rp => rp.Steps);
        // Deployment steps come first, followed by runbook steps. Duplicates are kept.
        return [.. deploymentSteps, .. runbookSteps];
    }

    /// <summary>
    /// Returns the distinct non-null values of one property across every action of every loaded
    /// step. Actions without the property are skipped, so the result can be empty.
    /// </summary>
    string[] GetPropertyValuesFromAllActions(string propertyName)
    {
        return deploymentAndRunbookProcessSteps.Value
            .SelectMany(step => step.Actions.Select(action =>
            {
                if (!action.Properties.TryGetValue(propertyName, out var d))
                {
                    return null;
                }

                return d.Value;
            }))
            .WhereNotNull()
            .Distinct()
            .ToArray();
    }

    /// <summary>
    /// Loads deployments of the exported releases and keeps only the machine references that are
    /// being exported too.
    /// </summary>
    Deployment[] LazyDeployments()
    {
        // The configuration decides whether deployments are exported at all, and if not, no query
        // is run.
        if (!configuration.ShouldExportDeploymentsAndChildren())
        {
            return [];
        }

        // Read before the query so the deployment targets load first and can be used to trim each
        // deployment.
        var deploymentTargetsValue = deploymentTargets.Value;
        var batches = releaseIds.BatchWithBlockSize(2000).ToList();
        systemLog.Info("Loading deployments...");

        return batches.SelectMany(batch => transaction.Query<Deployment>().Where(d => batch.Contains(d.ReleaseId))
                .ToList())
            .Select(deployment =>
            {
                if (deploymentTargetsValue.Any())
                {
                    // Removes ids of machines that are not exported. For example, with exported
                    // targets {M1} a deployment to {M1, M2} keeps only M1.
                    deployment.DeployedToMachineIds.RemoveWhere(id => deploymentTargetsValue.None(x => x.Id == id));
                }
                else
                {
                    // With no targets exported (for example when machines are ignored), every
                    // deployment loses all its machine ids.
                    deployment.DeployedToMachineIds.Clear();
                }

                return deployment;
            })
            .ToArray();
    }

    /// <summary>
    /// Resolves the worker pool named or identified by each action, searching all pools in the
    /// database.
    /// </summary>
    WorkerPool[] LazyWorkerPools()
    {
        var allPools = transaction.Query<WorkerPool>().ToList();
        var steps = deploymentAndRunbookProcessSteps.Value;
        systemLog.Info("Loading worker pools...");
        return steps.SelectMany(step => step.Actions)
            .Select(action => action.WorkerPoolIdOrName)
            .WhereNotNull()
            .Select(poolIdOrName => allPools.First(pool => pool.IsMatch(poolIdOrName)))
            .Distinct()
            .ToArray();
    }

    /// <summary>
    /// Gathers lifecycles used by channels of the exported projects or set directly on those
    /// projects, with channels queried in blocks of 2000 project ids.
    /// </summary>
    Lifecycle[] LazyLifecycles()
    {
        systemLog.Info("Loading lifecycles...");
        var projectIdsValue = projectIds;

        return projectIdsValue.BatchWithBlockSize(2000)
            .SelectMany(batch =>
            {
                var channels = transaction.Query<Channel>().Where(c => batch.Contains(c.ProjectId)).ToList();
                var channelLifecycles = channels.Select(c => c.LifecycleId?.Value).ToList();
                var projectLifecycles = projects.Select(p => p.LifecycleId).ToList();
                // Project lifecycle ids are taken from all selected projects, while channel
                // lifecycle ids come from the current block only.
                return transaction.Query<Lifecycle>().Where(l => channelLifecycles.Contains(l.Id) || projectLifecycles.Contains(l.Id)).ToList();
            }).ToArray();
    }

    /// <summary>
    /// Selects machines that match a role used by some step and sit in at least one exported
    /// environment, then trims their environment and tenant links to exported ones.
    /// </summary>
    DeploymentTarget[] LazyDeploymentTargets()
    {
        if (configuration.IgnoreMachines) return [];

        var steps = deploymentAndRunbookProcessSteps.Value;
        var environmentsValue = environments.Value;
        var tenantsValue = tenants.Value;
        systemLog.Info("Loading deployment targets...");
        // Roles come from the target roles property of each step as comma-separated text, so "web,
        // api" yields the roles "web" and "api".
        var roles = new ReferenceCollection(steps.SelectMany(step =>
                step.Properties.TryGetValue(SpecialVariables.Action.TargetRoles, out var roleString)
                    ? roleString.Value.Split(',').Select(role => role.Trim())
                    : [])
            .WhereNotNull());

        // All deployment targets are read into memory, because role matching and environment
        // checks run in code, not in the query.
        return transaction.Query<DeploymentTarget>()
            .AsEnumerable()
            .Where(machine => machine.AppliesToRoles(roles) &&
                              environmentsValue.Any(env => machine.EnvironmentIds.Contains(env.Id.ToDeploymentEnvironmentId())))
            .Select(machine =>
            {
                // Changes the loaded machine in place so it refers only to exported environments.
                machine.ChangeEnvironmentIds(machine.EnvironmentIds
                    .Intersect(environmentsValue.Select(e => e.Id.ToDeploymentEnvironmentId())).ToList());
                // If tenants are ignored, tenantsValue is empty, so every tenant link on the
                // machine is removed.
                machine.ChangeTenantIds(machine.TenantIds.Intersect(tenantsValue.Select(t => t.Id.ToTenantId()))
                    .ToList());
                return machine;
            })
            .ToArray();
    }

    /// <summary>
    /// Returns workers that belong to at least one of the worker pools referenced by exported
    /// steps. Returns nothing when machines are ignored.
    /// </summary>
    Worker[] LazyWorkers()
    {
        if (configuration.IgnoreMachines) return [];
        var allPools = workerPools.Value;
        systemLog.Info("Loading workers...");
        var allPoolIds = allPools.Select(wp => wp.Id).Select(id => id.ToWorkerPoolId()).ToArray();
        return transaction.Query<Worker>().AsEnumerable().Where(machine => machine.WorkerPoolIds.Any(poolId => allPoolIds.Contains(poolId)))
            .ToArray();
    }

    /// <summary>
    /// Keeps tenants connected to at least one exported project and disconnects them from every
    /// other project.
    /// </summary>
    Octopus.Core.Model.Tenants.Tenant[] LazyTenants()
    {
        if (configuration.IgnoreTenants) return [];
        systemLog.Info("Loading tenants...");
        return transaction.Query<Octopus.Core.Model.Tenants.Tenant>()
            .AsNoTracking()
            .ToList()
            .Where(t => t.GetConnectedProjectIds().Intersect(projectIds).Any())
            .Select(tenant =>
            {
                // ToList copies the matching entries first, so the loop does not enumerate
                // ProjectEnvironments while DisconnectProject runs on the same tenant.
                foreach (var projectEnvironment in tenant.ProjectEnvironments.Where(projectEnvironment => !projectIds.Contains(projectEnvironment.ProjectId)).ToList())
                {
                    tenant.DisconnectProject(projectEnvironment.ProjectId);
                }

                return tenant;
            })
            .ToArray();
    }

    /// <summary>
    /// Finds the spaces owning the exported projects, excluding the default space, by re-querying
    /// projects in blocks of 2000 ids.
    /// </summary>
    Space[] LazySpaces()
    {
        systemLog.Info("Loading spaces...");
        var batches = projectIds.BatchWithBlockSize(2000).ToList();

        // spaceIds stays deferred and is enumerated when the final Space query runs.
        var spaceIds = batches
            .Select(batch => batch.Select(x => x.Value))
            .SelectMany(batch => transaction.Query<Project>().Where(p => batch.Contains(p.Id)))
            .Select(p => p.SpaceId.Value)
            .Distinct();

        return transaction.Query<Space>().Where(s => spaceIds.Contains(s.Id) && !s.IsDefault).ToArray();
    }

    /// <summary>
    /// Keeps accounts that are unrestricted or scoped to an exported environment, and narrows the
    /// environment scope of the scoped ones.
    /// </summary>
    public SpaceAccount[] GetSpaceAccounts()
    {
        var environmentsValue = environments.Value;

        systemLog.Info("Loading accounts...");
        return transaction.Query<SpaceAccount>()
            .ToList()
            .Where(account => !account.EnvironmentIds.Any() || environmentsValue.Any(env => account.EnvironmentIds.Contains(env.Id.ToDeploymentEnvironmentId())))
            .Select(account =>
            {
                account.ChangeEnvironmentIds(account.EnvironmentIds
                    .Intersect(environmentsValue.Select(e => e.Id.ToDeploymentEnvironmentId()))
                    .ToHashSet());
                return account;
            })
            .ToArray();
    }

    /// <summary>
    /// Loads the step templates whose ids appear in the template id property of any exported
    /// action.
    /// </summary>
    public Octopus.Core.Model.Projects.ActionTemplate[] GetActionTemplates()
    {
        systemLog.Info("Loading action templates...");

        var actionTemplateIds = GetPropertyValuesFromAllActions(SpecialVariables.Action.Template.Id);

        return transaction.LoadMany<Octopus.Core.Model.Projects.ActionTemplate>(actionTemplateIds)
            .ToArray();
    }

    /// <summary>
    /// Reloads action templates through GetActionTemplates, so they are queried and logged again,
    /// then loads the community templates they link to.
    /// </summary>
    public CommunityActionTemplate[] GetCommunityActionTemplates()
    {
        systemLog.Info("Loading community action templates...");
        var communityActionTemplateIds = GetActionTemplates()
            .Select(x => x.CommunityActionTemplateId)
            .Distinct();

        return transaction.Query<CommunityActionTemplate>().Where(c => communityActionTemplateIds.Contains(c.Id))
            .ToArray();
    }

    /// <summary>
    /// API keys are never exported, and an empty array is returned for them.
    /// </summary>
    public ApiKey[] GetApiKeys()
    {
        systemLog.Info("Skipping API Keys - not supported");
        return [];
    }

    public CertificateConfiguration[] GetCertificateConfiguration()
    {
        systemLog.Info("Skipping Certificate configurations - not supported");
        return [];
    }

    /// <summary>
    /// When certificates are included, every certificate in the database is returned, not only
    /// those used by the exported projects.
    /// </summary>
    public Octopus.Core.Model.Certificate[] GetCertificates()
    {
        systemLog.Info("Exporting certificates...");
        return configuration.IgnoreCertificates
            ? []
            : transaction.Query<Octopus.Core.Model.Certificate>().ToArray();
    }

    public virtual Deployment[] GetDeployments() => deployments.Value;

    public StaticDeploymentEnvironment[] GetEnvironments() => environments.Value;

    /// <summary>
    /// Returns the referenced worker pools, plus a default worker pool for each exported
    /// non-default space that lacks one by name.
    /// </summary>
    public WorkerPool[] GetWorkerPools()
    {
        var spaceIdsValue = spaces.Value;
        var workerPoolsValue = workerPools.Value;
        var defaultPoolsToAdd = new List<WorkerPool>();
        foreach (var spaceId in spaceIdsValue.Where(s => s.Id.ToSpaceId() != DefaultIdentifiers.DefaultSpaceId)
                     .Select(s => s.Id.ToSpaceId()))
        {
            if (!workerPoolsValue.Any(x => x.SpaceId == spaceId && x.Name == "Default Worker Pool"))
            {
                // The added pool uses the fixed id "WorkerPools-0" and the space id. Union then
                // drops any added entry equal to one already present.
                defaultPoolsToAdd.Add(new StaticWorkerPool("WorkerPools-0",
                    spaceId,
                    "Default Worker Pool",
                    "default-worker-pool",
                    "Default pool of workers",
                    true,
                    0));
            }
        }

        return workerPoolsValue.Union(defaultPoolsToAdd).ToArray();
    }

    public Event[] GetEventsInSpaces(IEnumerable<Space> spaces)
    {
        systemLog.Info("Skipping Events - not supported");
        return [];
    }

    public Proxy[] GetProxies()
    {
        systemLog.Info("Loading proxies...");
        return transaction.Query<Proxy>().ToArray();
    }

    /// <summary>
    /// Returns feeds referenced by package actions, plus the built-in package and release feeds for
    /// each exported non-default space that lacks them.
    /// </summary>
    public Feed[] GetFeeds()
    {
        var spacesValue = spaces.Value;
        systemLog.Info("Loading feeds...");
        // Only values starting with "feeds-" in any letter case are treated as feed ids. Other
        // values in the property are ignored.
        var explicitFeedIds = GetPropertyValuesFromAllActions(SpecialVariables.Action.Package.FeedId).Where(feedId => feedId.StartsWith("feeds-", StringComparison.OrdinalIgnoreCase));
        var existingFeeds = transaction.Query<Feed>().Where(f => explicitFeedIds.Contains(f.Id)).ToList();
        var feedsToAdd = new List<Feed>();
        foreach (var spaceId in spacesValue.Where(s => s.Id.ToSpaceId() != DefaultIdentifiers.DefaultSpaceId)
                     .Select(s => s.Id.ToSpaceId()))
        {
            // Each built-in feed configuration is built for the target space with the fixed id
            // "Feeds-0" and is compared with existing feeds by name.
            var packageFeed = BuiltInPackageRepository.FeedConfiguration(spaceId, "Feeds-0".ToFeedId());
            if (!existingFeeds.Any(x => x.SpaceId == spaceId && x.Name == packageFeed.Name))
            {
                feedsToAdd.Add(packageFeed);
            }

            var releaseFeed = BuiltInReleaseRepository.FeedConfiguration(spaceId, "Feeds-0".ToFeedId());
            if (!existingFeeds.Any(x => x.SpaceId == spaceId && x.Name == releaseFeed.Name))
            {
                feedsToAdd.Add(releaseFeed);
            }
        }

        return existingFeeds.Union(feedsToAdd).ToArray();
    }

    /// <summary>
    /// Loads the library variable sets included by exported projects or frozen in their release
    /// snapshots. Union removes duplicate ids before the blocks of 2000 are queried.
    /// </summary>
    public LibraryVariableSet[] GetLibraryVariableSets()
    {
        systemLog.Info("Loading library variable sets...");
        var libraryVariableIdsFromProjects = projects.SelectMany(p => p.IncludedLibraryVariableSetIds);
        var libraryVariableIdsFromReleases = releases.SelectMany(r => r.LibraryVariableSetSnapshots.Select(snapshot => snapshot.LibraryVariableSetId));
        var libraryVariableSetIds = libraryVariableIdsFromProjects.Union(libraryVariableIdsFromReleases);
        var batches = libraryVariableSetIds.BatchWithBlockSize(2000).ToList();

        return batches.SelectMany(batch => transaction.Query<LibraryVariableSet>().Where(lvs => batch.Contains(lvs.Id))
                .ToList())
            .ToArray();
    }

    /// <summary>
    /// No license is exported, so callers receive null.
    /// </summary>
    public License GetLicense() => null;

    /// <summary>
    /// Returns the loaded lifecycles plus a "Default Lifecycle" with id "Lifecycles-0" for each
    /// exported non-default space that has none by that name.
    /// </summary>
    public Lifecycle[] GetLifecycles()
    {
        var spacesValue = spaces.Value;
        var lifecyclesValue = lifecycles.Value;
        var lifecyclesToAdd = new List<Lifecycle>();
        foreach (var spaceId in spacesValue.Where(s => s.Id.ToSpaceId() != DefaultIdentifiers.DefaultSpaceId)
                     .Select(s => s.Id.ToSpaceId()))
        {
            if (!lifecyclesValue.Any(x => x.SpaceId == spaceId && x.Name == "Default Lifecycle"))
            {
                lifecyclesToAdd.Add(new Lifecycle(spaceId,
                    "Lifecycles-0".ToLifecycleId(),
                    "Default Lifecycle",
                    "default-lifecycle"));
            }
        }

        return lifecyclesValue.Union(lifecyclesToAdd).ToArray();
    }

    public DeploymentTarget[] GetMachines() => deploymentTargets.Value;

    public Worker[] GetWorkers() => workers.Value;

    /// <summary>
    /// Returns the groups of the exported projects plus a "Default Project Group" for each exported
    /// non-default space missing one, with its description set to empty.
    /// </summary>
    public ProjectGroup[] GetProjectGroups()
    {
        var spacesValue = spaces.Value;
        systemLog.Info("Loading project groups...");
        var projectGroupIds = projects.Select(p => p.ProjectGroupId).Distinct();
        var existing = transaction.Query<ProjectGroup>().Where(projectGroup => projectGroupIds.Contains(projectGroup.Id)).ToList();
        var toAdd = new List<ProjectGroup>();
        foreach (var spaceId in spacesValue.Where(s => s.Id.ToSpaceId() != DefaultIdentifiers.DefaultSpaceId)
                     .Select(s => s.Id.ToSpaceId()))
        {
            if (!existing.Any(x => x.SpaceId == spaceId && x.Name == "Default Project Group"))
            {
                var projectGroup = new ProjectGroup("ProjectGroups-0", spaceId, "Default Project Group", "default-project-group");
                projectGroup.ChangeDescription(string.Empty);
                toAdd.Add(projectGroup);
            }
        }

        return existing.Union(toAdd).ToArray();
    }

    public Project[] GetProjects() => projects;

    public Octopus.Core.Model.Projects.Release[] GetReleases() => releases;

    /// <summary>
    /// No SMTP configuration is exported, so callers receive null.
    /// </summary>
    public SmtpConfiguration GetSmtpConfiguration() => null;

    public Subscription[] GetSubscriptions()
    {
        systemLog.Info("Skipping Subscriptions - not supported");
        return [];
    }

    public Space[] GetSpaces() => spaces.Value;

    /// <summary>
    /// Creates one scoped role per exported non-default space, giving the space manager role to the
    /// administrators team within that space.
    /// </summary>
    public ScopedUserRole[] GetScopedUserRoles()
        => spaces.Value.Where(s => s.Id.ToSpaceId() != DefaultIdentifiers.DefaultSpaceId)
            .Select(s => s.Id.ToSpaceId())
            .Select(b => new ScopedUserRole("ScopedUserRoles-0",
                b,
                "userroles-spacemanager",
                Team.OctopusAdministratorsTeamId.ToTeamId()))
            .ToArray();

    /// <summary>
    /// Creates a space managers team for each exported non-default space. If there is at least one
    /// such space, it also adds the administrators team, loaded once from the database.
    /// </summary>
    public Team[] GetTeams() =>
        spaces.Value.Where(s => s.Id.ToSpaceId() != DefaultIdentifiers.DefaultSpaceId)
            .Select(s => s.Id.ToSpaceId())
            .Select(c => new ConfigurableTeam(c,
                Team.SpaceManagersTeamIdFor(c).ToTeamId(),
                Team.SpaceManagerTeamName,
                SlugGenerator.GenerateSlug(Team.SpaceManagerTeamName, _ => false),
                null))
            .Concat(spaces.Value.Any(s => s.Id.ToSpaceId() != DefaultIdentifiers.DefaultSpaceId)
                ? [transaction.LoadRequired<Team>(Team.OctopusAdministratorsTeamId)]
                : new Team[0])
            .ToArray();

    public Octopus.Core.Model.Tenants.Tenant[] GetTenants() => tenants.Value;

    /// <summary>
    /// Returns a tenant's variables whose owner is an exported project or a library variable set
    /// included by an exported project. The owner filter runs in memory after the tenant query.
    /// </summary>
    public TenantVariable[] GetTenantVariables(TenantId tenantId)
    {
        systemLog.Info("Loading tenant variables...");
        return transaction.Query<TenantVariable>()
            .Where(tv => tv.TenantId == tenantId)
            .AsEnumerable()
            .Where(tv => projectIds.Contains(tv.OwnerId.ToProjectId()) || projects.SelectMany(p => p.IncludedLibraryVariableSetIds).Contains(tv.OwnerId))
            .ToArray();
    }

    /// <summary>
    /// The space manager role is exported only when some non-default space is exported, matching
    /// the teams and scoped roles above.
    /// </summary>
    public UserRole[] GetUserRoles()
        => spaces.Value.Any(s => s.Id.ToSpaceId() != DefaultIdentifiers.DefaultSpaceId)
            ? transaction.Query<UserRole>().Where(role => role.Id == "userroles-spacemanager").ToArray()
            : new UserRole[0];

    public User[] GetUsers()
    {
        systemLog.Info("Skipping Users - not supported");
        return [];
    }

    public Runbook[] GetRunbooks() => runbooks;

    public RunbookSnapshot[] GetRunbookSnapshots() => runbookSnapshots;

    /// <summary>
    /// Runbook runs are never exported; only runbooks and their snapshots are.
    /// </summary>
    public RunbookRun[] GetRunbookRuns()
    {
        systemLog.Info("Skipping Runbook runs - not supported");
        return [];
    }
}
