/*
 * Builds the live status dashboards for a whole space and for a single project from stored
 * application instances and their cached statuses. GetSpaceDashboard reads the space's dashboard
 * configuration and stops early when the space has no enabled Kubernetes targets and no Argo CD
 * gateways. Otherwise it resolves the included projects and the tenant filter, loads the matching
 * application instances, drops those the caller may not view, keeps one instance per project and
 * environment, looks up each status, and groups the results by project group. GetProjectDashboard
 * follows the same steps for one project across every environment in the space and the tenants
 * linked to that project, and keeps one entry per tenant. The two private records act as
 * value-compared keys for project, environment and tenant combinations throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using EF = Microsoft.EntityFrameworkCore.EF;
using Octopus.CoreUtilities.Extensions;
using Octopus.Core.Extensions;
using Octopus.Core.Features.DashboardConfiguration;
using Octopus.Core.Features.Dashboard.Bff.Mapping;
using Octopus.Core.Features.Machines;
using Octopus.Core.Infrastructure.Logging;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Core.Persistence.Database;
using Octopus.Core.RelationalStorage;
using Octopus.Core.Features.Tenants;
using Octopus.Core.Security.Restrictions.ModelRestrictionMap.Observability;
using Octopus.Kubernetes;
using Octopus.Observability.Features.Caching;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.TagSets;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;
using Octopus.Server.MessageContracts.Features.ProjectGroups;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Serilog;

namespace Octopus.Observability.Features.LiveStatus;

/// <summary>
/// Read-only aggregator; it holds no state between calls beyond the injected stores, cache and
/// logger, so each dashboard request recomputes everything from storage and the status cache.
/// </summary>
public class LiveStatusDashboardDataSource : ILiveStatusDashboardDataSource
{
    private readonly LoadDashboardConfiguration loadDashboardConfiguration;
    private readonly ApplicationInstanceRepository applicationInstanceRepository;
    /// <summary>
    /// Source of per-instance statuses; GetApplicationStatuses calls it once for each instance that
    /// survives filtering.
    /// </summary>
    private readonly ApplicationInstanceStatusCache applicationInstanceStatusCache;
    private readonly IReadOnlyDocumentStore<Core.Model.Machines.DeploymentTargets.DeploymentTarget, string> deploymentTargetDocumentStore;
    private readonly IReadOnlyDocumentStore<Core.Model.Observability.KubernetesMonitor, KubernetesMonitorId> monitorDocumentStore;
    private readonly IReadOnlyDocumentStore<Core.Model.Projects.Project, string> projectStore;
    private readonly IReadOnlyDocumentStore<Core.Model.Tenants.Tenant, string> tenantDocumentStore;
    private readonly IReadOnlyDocumentStore<Core.Model.Environments.StaticDeploymentEnvironment, string> deploymentEnvironmentDocumentStore;
    private readonly IReadOnlyDocumentStore<Core.Model.Kubernetes.ArgoCD.ArgoCDGateway, ArgoCDGatewayId> argoCDGatewayDocumentStore;
    private readonly IReadOnlyDocumentStore<Core.Model.Projects.ProjectGroup, string> projectGroupStore;
    private readonly IReadOnlyDocumentStore<Core.Model.Projects.Deployment, DeploymentId> deploymentStore;
    /// <summary>
    /// Used both to load a required project by id and to obtain the access checker that filters
    /// application instances by live status view permission.
    /// </summary>
    private readonly IOctopusQueryExecutor queryExecutor;
    private readonly ILogger logger;

    public LiveStatusDashboardDataSource(
        LoadDashboardConfiguration loadDashboardConfiguration,
        ApplicationInstanceRepository applicationInstanceRepository,
        ApplicationInstanceStatusCache applicationInstanceStatusCache,
        IReadOnlyDocumentStore<Core.Model.Machines.DeploymentTargets.DeploymentTarget, string> deploymentTargetDocumentStore,
        IReadOnlyDocumentStore<Core.Model.Projects.Project, string> projectStore,
        IReadOnlyDocumentStore<Core.Model.Tenants.Tenant, string> tenantDocumentStore,
        IReadOnlyDocumentStore<Core.Model.Environments.StaticDeploymentEnvironment, string> deploymentEnvironmentDocumentStore,
        IReadOnlyDocumentStore<Core.Model.Kubernetes.ArgoCD.ArgoCDGateway, ArgoCDGatewayId> argoCDGatewayDocumentStore,
        IReadOnlyDocumentStore<Core.Model.Observability.KubernetesMonitor, KubernetesMonitorId> monitorDocumentStore,
        IReadOnlyDocumentStore<Core.Model.Projects.ProjectGroup, string> projectGroupStore,
        IReadOnlyDocumentStore<Core.Model.Projects.Deployment, DeploymentId> deploymentStore,
        IOctopusQueryExecutor queryExecutor,
        ILogger logger)
    {
        this.loadDashboardConfiguration = loadDashboardConfiguration;
        this.applicationInstanceRepository = applicationInstanceRepository;
        this.applicationInstanceStatusCache = applicationInstanceStatusCache;
        this.deploymentTargetDocumentStore = deploymentTargetDocumentStore;
        this.monitorDocumentStore = monitorDocumentStore;
        this.projectStore = projectStore;
        this.tenantDocumentStore = tenantDocumentStore;
        this.deploymentEnvironmentDocumentStore = deploymentEnvironmentDocumentStore;
        this.argoCDGatewayDocumentStore = argoCDGatewayDocumentStore;
        this.projectGroupStore = projectGroupStore;
        this.deploymentStore = deploymentStore;
        this.queryExecutor = queryExecutor;
        this.logger = logger;
    }

    /// <summary>
    /// An empty or null partial name applies no name filter; otherwise it is matched against both
    /// project names and project group names. Each stage runs inside its own timed log operation,
    /// and Complete is called only after that stage succeeds.
    /// </summary>
    public async Task<ProjectsDashboardLiveStatus> GetSpaceDashboard(SpaceId spaceId, string projectOrGroupPartialName, CancellationToken cancellationToken)
    {
        List<ProjectId> dashboardIncludedProjectIds;
        List<ProjectGroupId> dashboardIncludedProjectGroupIds;
        List<DeploymentEnvironmentId> dashboardIncludedEnvironmentIds;
        List<TenantId> dashboardIncludedTenantIds;
        List<TagCanonicalId> dashboardIncludedTenantTags;
        using (var operation = logger.BeginTimedOperation("Loading dashboard configuration").WithLogEventLevel())
        {
            // The configuration collections are copied into lists here so they outlive the timed
            // block. Empty project, group and tenant lists later mean "no restriction" in
            // ResolveIncludedProjects and ResolveTenantFilter.
            var dashboardConfiguration = await loadDashboardConfiguration.LoadOrDefault(spaceId, cancellationToken);

            dashboardIncludedProjectIds = dashboardConfiguration.IncludedProjectIds.ToList();
            dashboardIncludedProjectGroupIds = dashboardConfiguration.IncludedProjectGroupIds.Select(p => p.ToProjectGroupId()).ToList();
            dashboardIncludedEnvironmentIds = dashboardConfiguration.IncludedEnvironmentIds.ToList();
            dashboardIncludedTenantIds = dashboardConfiguration.IncludedTenantIds.ToList();
            dashboardIncludedTenantTags = dashboardConfiguration.IncludedTenantTags.Select(t => t.ToTagCanonicalId()).ToList();
            operation.Complete();
        }

        // Counts only enabled deployment targets of the Kubernetes agent type in this space.
        // Scoping is bypassed because only the count is used, both for the early return and for
        // the noLiveStatus flag below.
        var kubernetesTentacleTargetCount = await deploymentTargetDocumentStore.WithoutScoping("We only use this to produce a boolean of whether this space supports live object status, no further information is exposed over the API")
                                                                               .Query()
                                                                               .WhereHaveSpaceId(spaceId)
                                                                               .Where(dt => !dt.IsDisabled)
                                                                               .WhereHasDeploymentTargetTypes(KubernetesConstants.KubernetesTentacleDeploymentTargetType.Id)
                                                                               .CountAsync(cancellationToken);

        // Counts enabled Kubernetes API targets separately, because any such target on its own
        // sets noLiveStatus in the final response.
        var kubernetesApiTargetCount = await deploymentTargetDocumentStore.WithoutScoping("We only use this to produce a boolean of whether this space supports live object status, no further information is exposed over the API")
                                                                          .Query()
                                                                          .WhereHaveSpaceId(spaceId)
                                                                          .Where(dt => !dt.IsDisabled)
                                                                          .WhereHasDeploymentTargetTypes(KubernetesConstants.KubernetesDeploymentTargetType.Id)
                                                                          .CountAsync(cancellationToken);

        // Argo CD gateways are counted without a disabled filter; a single gateway is enough to
        // keep the dashboard from returning early.
        var argoCDGatewayCount = await argoCDGatewayDocumentStore.WithoutScoping("We only use this to produce a boolean of whether this space supports live object status, no further information is exposed over the API")
                                                                 .Query()
                                                                 .Where(a => a.SpaceId == spaceId)
                                                                 .CountAsync(cancellationToken);

        // With zero agent targets, zero API targets and zero gateways, the space cannot show live
        // status. An empty response with both flags false is returned, and the monitor count and
        // every project or instance query are skipped.
        if (kubernetesTentacleTargetCount + kubernetesApiTargetCount + argoCDGatewayCount == 0)
        {
            return new ProjectsDashboardLiveStatus(false, false, new List<Octopus.Observability.MessageContracts.Features.Kubernetes.ResourceSourceType>(), new List<ProjectGroupLiveStatus>());
        }

        // Monitors are counted so that they can be compared against the agent target count; fewer
        // monitors than agent targets marks the space as lacking live status for some targets.
        var monitorCount = await monitorDocumentStore.WithoutScoping("We only use this to produce a boolean of whether this space supports live object status, no further information is exposed over the API")
                                                     .Query()
                                                     .Where(mon => mon.SpaceId == spaceId)
                                                     .CountAsync(cancellationToken);

        List<Core.Model.Projects.Project> projects;
        using (var operation = logger.BeginTimedOperation("Loading projects").WithLogEventLevel())
        {
            // Projects come back ordered by group name and then project name. MapProjectGroups
            // keeps this order within each group.
            projects = await ResolveIncludedProjects(projectOrGroupPartialName, dashboardIncludedProjectIds, dashboardIncludedProjectGroupIds, cancellationToken);
            operation.Complete();
        }

        List<TenantId> tenantIds;
        using (var operation = logger.BeginTimedOperation("Loading tenants").WithLogEventLevel())
        {
            // Yields an empty list when the configuration has neither tenant ids nor tenant tags.
            // Otherwise it yields the ids of tenants matching either criterion, which may itself
            // be empty.
            tenantIds = await ResolveTenantFilter(dashboardIncludedTenantIds, dashboardIncludedTenantTags, cancellationToken);
            operation.Complete();
        }

        List<ApplicationInstance> applicationInstances;
        using (var operation = logger.BeginTimedOperation("Loading application instances").WithLogEventLevel())
        {
            // The instance query is bounded by the resolved projects, the configured environments
            // and the tenant filter. The permission check then removes instances the current
            // caller may not view.
            applicationInstances = await GetAllowedApplicationInstances(spaceId, cancellationToken, projects, dashboardIncludedEnvironmentIds, tenantIds);
            operation.Complete();
        }

        List<ApplicationInstance> applicationInstancesToConsider;
        using (var operation = logger.BeginTimedOperation("Filtering application instances by latest in environment").WithLogEventLevel())
        {
            // Reduces the instances to at most one per project and environment pair, so the
            // dashboard shows a single status per cell even when several tenants are deployed
            // there.
            applicationInstancesToConsider = await FilterApplicationInstancesToLatestPerProjectEnvironment(applicationInstances, cancellationToken);
            operation.Complete();
        }

        Dictionary<ApplicationInstanceCombinedId, ApplicationInstanceLiveStatus> statusMap;
        using (var operation = logger.BeginTimedOperation("Calculating application instance statuses").WithLogEventLevel())
        {
            // Projects are keyed by id so that GetApplicationStatuses can read each project's
            // CombineHealthAndSyncStatusInDashboardLiveStatus setting.
            statusMap = await GetApplicationStatuses(
                                                     projects.ToDictionary(p => p.Id.ToProjectId(), p => p),
                                                     applicationInstancesToConsider,
                                                     cancellationToken);
            operation.Complete();
        }

        List<ProjectGroupLiveStatus> projectGroupLiveStatuses;
        using (var operation = logger.BeginTimedOperation("Mapping response").WithLogEventLevel())
        {
            projectGroupLiveStatuses = MapProjectGroups(projects, statusMap);
            operation.Complete();
        }

        using (var operation = logger.BeginTimedOperation("Getting application instance resource source types").WithLogEventLevel())
        {
            // Source types are gathered only for the instances kept after the
            // latest-per-environment reduction, so they match what the dashboard displays.
            var sourceTypes = await applicationInstanceRepository.GetResourceSourceTypes(applicationInstancesToConsider.Select(a => a.Id).ToList(), cancellationToken);
            operation.Complete();
            // True when any Kubernetes API target exists or when agent targets outnumber monitors.
            // For example, 3 agent targets with 2 monitors gives true; 2 agent targets with 2
            // monitors and no API targets gives false.
            var noLiveStatus = kubernetesApiTargetCount > 0 || kubernetesTentacleTargetCount > monitorCount;

            // The first flag is always true on this path, because the early return has already
            // handled spaces with no capable targets or gateways.
            var liveStatuses = new ProjectsDashboardLiveStatus(true, noLiveStatus, sourceTypes.ToHashSet(), projectGroupLiveStatuses);

            return liveStatuses;
        }
    }

    /// <summary>
    /// The repository query filters by project, environment and tenant. Permission is then checked
    /// in memory for each returned instance against its own space, project, environment and tenant,
    /// so the result is always a subset of the query result.
    /// </summary>
    async Task<List<ApplicationInstance>> GetAllowedApplicationInstances(
        SpaceId spaceId,
        CancellationToken cancellationToken,
        List<Core.Model.Projects.Project> projects,
        List<DeploymentEnvironmentId> dashboardIncludedEnvironmentIds,
        List<TenantId> tenantFilterIds)
    {
        var queriedApplicationInstances = (await applicationInstanceRepository.GetMany(spaceId,
                                                                           projects.Select(p => p.Id.ToProjectId()).ToArray(),
                                                                           dashboardIncludedEnvironmentIds,
                                                                           tenantFilterIds,
                                                                           cancellationToken)).ToList();

        // One checker is created for the whole batch and reused for every instance in the Where
        // clause.
        var liveStatusAccessChecker = queryExecutor.GetAccessChecker<ViewLiveStatusRequest>();
        var applicationInstances = queriedApplicationInstances.
                                                               Where(a => liveStatusAccessChecker.CanView(new ViewLiveStatusRequest(a.SpaceId, a.ProjectId, a.EnvironmentId, a.TenantId)).IsAllowed).ToList();
        return applicationInstances;
    }

    /// <summary>
    /// Unlike the space dashboard, this reads no dashboard configuration. The environments are
    /// every environment in the space, and the tenants are those connected to the project.
    /// </summary>
    public async Task<ProjectLiveStatus> GetProjectDashboard(SpaceId spaceId, ProjectId projectId, CancellationToken cancellationToken)
    {
        Core.Model.Projects.Project project;
        using (var operation = logger.BeginTimedOperation("Loading project").WithLogEventLevel())
        {
            // Loaded through the query executor as a required document, so the project's own
            // CombineHealthAndSyncStatusInDashboardLiveStatus setting can drive status
            // calculation.
            project = await queryExecutor.LoadRequiredAsync<Core.Model.Projects.Project>(projectId.Value, cancellationToken);
            operation.Complete();
        }

        List<TenantId> tenantIds;
        using (var operation = logger.BeginTimedOperation("Loading tenants").WithLogEventLevel())
        {
            // Tenant ids collected here are used only for the in-memory filter below and are not
            // passed to the repository query.
            var tenants = await tenantDocumentStore.GetAllForProjectFromFullTableCacheAsync(projectId, cancellationToken);
            tenantIds = tenants.Select(t => t.Id.ToTenantId()).ToList();
            operation.Complete();
        }

        List<DeploymentEnvironmentId> environments;
        using (var operation = logger.BeginTimedOperation("Loading environments").WithLogEventLevel())
        {
            // Every environment in the space is included, regardless of any dashboard
            // configuration, and only the ids are projected.
            environments = await deploymentEnvironmentDocumentStore.Query()
                                                            .Where(env => env.SpaceId == spaceId)
                                                            .Select(env => env.Id.ToDeploymentEnvironmentId())
                                                            .ToListAsync(cancellationToken);
            operation.Complete();
        }

        IReadOnlyCollection<ApplicationInstance> applicationInstances;
        using (var operation = logger.BeginTimedOperation("Loading application instances").WithLogEventLevel())
        {
            // The query passes a null tenant filter, and this line then narrows the result in
            // memory. Untenanted instances are always kept, while tenanted ones are kept only if
            // their tenant is linked to the project. For example, an instance for a tenant no
            // longer connected to the project is dropped.
            applicationInstances = await applicationInstanceRepository.GetMany(spaceId, new[] { projectId }, environments, tenantIds: null, cancellationToken);
            applicationInstances = applicationInstances.Where(a => a.TenantId == null || tenantIds.Contains(a.TenantId)).ToList();
            operation.Complete();
        }

        Dictionary<ApplicationInstanceCombinedId, ApplicationInstanceLiveStatus> statusMap;
        using (var operation = logger.BeginTimedOperation("Calculating application instance statuses").WithLogEventLevel())
        {
            // No latest-per-environment reduction happens here, so one environment can produce
            // several entries, one per tenant, each keyed by its own combined id.
            statusMap = await GetApplicationStatuses(new Dictionary<ProjectId, Core.Model.Projects.Project> { { project.Id.ToProjectId(), project } }, applicationInstances.ToList(), cancellationToken);
            operation.Complete();
        }

        using (var operation = logger.BeginTimedOperation("Retrieving live status source types for project").WithLogEventLevel())
        {
            var sourceTypes = await applicationInstanceRepository.GetResourceSourceTypes(applicationInstances.Select(a => a.Id).ToList(), cancellationToken);
            operation.Complete();
            // Entries whose status is NotSupported are left out, and each remaining status is sent
            // as the enum member's name through ToString.
            var liveStatuses = new ProjectLiveStatus(project.Id.ToProjectId(), sourceTypes.ToHashSet(),
                                                     statusMap
                                                         .Where(kvp => kvp.Value != ApplicationInstanceLiveStatus.NotSupported)
                                                         .Select(kvp => new EnvironmentLiveStatus(kvp.Key.EnvironmentId, kvp.Key.TenantId, kvp.Value.ToString()))
                                                         .ToArray());

            return liveStatuses;
        }
    }

    /// <summary>
    /// Expects each project, environment and tenant combination to appear at most once in the
    /// input, since ToDictionary throws on a duplicate key. The dictionary is reused both to find
    /// the latest tenant and to fetch that tenant's instance.
    /// </summary>
    async Task<List<ApplicationInstance>> FilterApplicationInstancesToLatestPerProjectEnvironment(List<ApplicationInstance> applicationInstances, CancellationToken cancellationToken)
    {
        var lookup = applicationInstances.ToDictionary(a => new ApplicationInstanceCombinedId(a.ProjectId, a.EnvironmentId, a.TenantId));
        // Maps each project and environment to the tenant of its most recently created tenanted
        // deployment, limited to combinations that have an instance.
        var latestDeployedTenantMap = await GetLatestTenantPerProjectEnvironment(lookup, cancellationToken);
        var applicationInstancesToConsider = applicationInstances
                                             .GroupBy(a => new ProjectEnvironment(a.ProjectId, a.EnvironmentId))
                                             .Select(group =>
                                              {
                                                  // The pair has no entry when none of its instances
                                                  // has a tenanted deployment, for example when only
                                                  // an untenanted instance exists. In that case the
                                                  // instance with the newest LastUpdated is chosen.
                                                  if (!latestDeployedTenantMap.TryGetValue(new ProjectEnvironment(group.Key.ProjectId, group.Key.EnvironmentId), out var latestDeployedToTenantId))
                                                  {
                                                      return group.OrderByDescending(o => o.LastUpdated).First();
                                                  }

                                                  // This indexer cannot miss, because
                                                  // GetLatestTenantPerProjectEnvironment only keeps
                                                  // deployments whose combined id is a key of lookup.
                                                  return lookup[new ApplicationInstanceCombinedId(group.Key.ProjectId, group.Key.EnvironmentId, latestDeployedToTenantId)];
                                              })
                                             .ToList();
        return applicationInstancesToConsider;
    }

    /// <summary>
    /// Statuses are fetched one at a time, each awaited in turn, so the total time grows with the
    /// number of instances.
    /// </summary>
    async Task<Dictionary<ApplicationInstanceCombinedId, ApplicationInstanceLiveStatus>> GetApplicationStatuses(
        IReadOnlyDictionary<ProjectId, Core.Model.Projects.Project> projects,
        List<ApplicationInstance> applicationInstances,
        CancellationToken cancellationToken)
    {
        // Calculate a status for each application instance
        var statusMap = new Dictionary<ApplicationInstanceCombinedId, ApplicationInstanceLiveStatus>();
        foreach (var a in applicationInstances)
        {
            var key = new ApplicationInstanceCombinedId(a.ProjectId, a.EnvironmentId, a.TenantId);
            // Resource status is enabled when the project is absent from the map or when the
            // project opts into combining health and sync status. Because of this, instances for
            // unknown projects still get the combined status.
            var isResourceStatusEnabled = !projects.TryGetValue(key.ProjectId, out var project) || project.CombineHealthAndSyncStatusInDashboardLiveStatus;
            var status = await applicationInstanceStatusCache.GetApplicationInstanceStatus(a.Id, isResourceStatusEnabled, cancellationToken);

            // TryAdd keeps the first status when two instances share the same combined id, and
            // silently ignores the later one.
            statusMap.TryAdd(key, status.Status);
        }

        return statusMap;
    }

    /// <summary>
    /// An empty result means "no tenant restriction" only when both inputs are empty. If filters
    /// are configured but match no tenant, the result is also empty, and what that means depends on
    /// the repository's handling of an empty tenant list.
    /// </summary>
    async Task<List<TenantId>> ResolveTenantFilter(List<TenantId> tenantIdsToFilterBy, List<TagCanonicalId> tenantTags, CancellationToken cancellationToken)
    {
        if (tenantTags.Count == 0 && tenantIdsToFilterBy.Count == 0)
        {
            return new List<TenantId>();
        }

        // Querying through the full table cache lets FilterByTenantIdsOrTags run in memory. Checks
        // are applied only to the results, so missing tenant permissions filter out rows instead
        // of failing the request.
        var queriedTenantIds = await tenantDocumentStore.WithFullTableCache("Using FTC here because the expression in FilterByTenantIdsOrTags can't be translated by EF")
                                                        .ApplyChecksToResultsOnly("The projects dashboard shouldn't require TenantView to view as untenanted deployments are still visible.")
                                                        .Query()
                                                        .FilterByTenantIdsOrTags(tenantIdsToFilterBy.Select(t => t.Value).ToArray(), tenantTags.ToArray())
                                                        .Select(t => t.Id.ToTenantId())
                                                        .ToListAsync(cancellationToken);
        return queriedTenantIds;
    }

    /// <summary>
    /// The sets are separate, so the database query matches the cross product of projects,
    /// environments and tenants. The in-memory ContainsKey filter then removes unwanted
    /// combinations. For example, with instances (P1,E1,T1) and (P1,E2,T2), a deployment (P1,E1,T2)
    /// matches the query but is discarded.
    /// </summary>
    async Task<Dictionary<ProjectEnvironment, TenantId>> GetLatestTenantPerProjectEnvironment(IDictionary<ApplicationInstanceCombinedId, ApplicationInstance> applicationInstances, CancellationToken cancellationToken)
    {
        // Null tenants are excluded from the set, so untenanted deployments never match the query,
        // and pairs with only untenanted instances get no map entry.
        var tenantIds = applicationInstances.Keys.Select(a => a.TenantId).Where(t => t != null).Distinct().ToHashSet();
        var projectIds = applicationInstances.Keys.Select(a => a.ProjectId).Distinct().ToHashSet();
        var environmentIds = applicationInstances.Keys.Select(a => a.EnvironmentId).Distinct().ToHashSet();

        // AsNoTracking is used because the deployments are only read to pick a tenant and are
        // never saved.
        var deploymentsQuery = deploymentStore.Query().AsNoTracking().Where(d =>
                                                                                                        environmentIds.Contains(d.EnvironmentId) && projectIds.Contains(d.ProjectId) && tenantIds.Contains(d.TenantId)
        );

        var deployments = await deploymentsQuery.ToListAsync(cancellationToken);
        // Within each project and environment group, the deployment with the latest Created value
        // wins, and its tenant becomes the map value. The key is rebuilt from that deployment,
        // which matches the group key because the deployment belongs to the group.
        var m = deployments
                .Where(d => applicationInstances.ContainsKey(new ApplicationInstanceCombinedId(d.ProjectId, d.EnvironmentId, d.TenantId)))
                .GroupBy(k => new ProjectEnvironment(k.ProjectId, k.EnvironmentId),
                         (_, g) => new
                         {
                             Deployment = g.MaxBy(d => d.Created)!,
                         })
                .ToDictionary(g => new ProjectEnvironment(g.Deployment!.ProjectId, g.Deployment!.EnvironmentId),
                              g => g.Deployment!.TenantId
                             );

        return m;
    }

    /// <summary>
    /// Record value equality lets this type serve directly as a dictionary key and lookup key; two
    /// instances with equal project, environment and tenant ids are the same key.
    /// </summary>
    record ApplicationInstanceCombinedId(ProjectId ProjectId, DeploymentEnvironmentId EnvironmentId, TenantId TenantId);
    /// <summary>
    /// Value-equal grouping key for the one-status-per-environment reduction, which ignores the
    /// tenant.
    /// </summary>
    record ProjectEnvironment(ProjectId ProjectId, DeploymentEnvironmentId EnvironmentId);

    /// <summary>
    /// The project, project group and name filters are combined with AND. For each list, an empty
    /// list applies no filter, and a null or empty name applies no name filter.
    /// </summary>
    async Task<List<Core.Model.Projects.Project>> ResolveIncludedProjects(string projectOrGroupPartialName, List<ProjectId> projectIds, List<ProjectGroupId> projectGroupIds, CancellationToken cancellationToken)
    {
        // The inner join with project groups supplies the group name for matching and sorting. A
        // project whose group is not found by the join is not returned.
        var queryable = projectStore.ApplyChecksToResultsOnly("The projects page shouldn't throw permissions errors, we should just return an empty response.")
                                    .Query().Join(projectGroupStore.Query(),
                                                  project => project.ProjectGroupId,
                                                  projectGroup => projectGroup.Id,
                                                  (project, projectGroup) => new { Project = project, ProjectGroupName = projectGroup.Name }
                                                 );

        if (projectIds.Count > 0)
            queryable = queryable.Where(p => projectIds.Contains(p.Project.Id.ToProjectId()));

        if (projectGroupIds.Count > 0)
            queryable = queryable.Where(p => projectGroupIds.Contains(p.Project.ProjectGroupId.ToProjectGroupId()));

        if (!projectOrGroupPartialName.IsNullOrEmpty())
        {
            // The same pattern is tested against both the project name and the group name, so a
            // match on either one includes the project.
            var groupOrNameLike = projectOrGroupPartialName.ToLikeParameter();
            queryable = queryable.Where(p => EF.Functions.Like(p.Project.Name, groupOrNameLike) || EF.Functions.Like(p.ProjectGroupName, groupOrNameLike));
        }

        // Sorting by group name first keeps the projects of each group together in the order
        // MapProjectGroups consumes them.
        queryable = queryable.OrderBy(p => p.ProjectGroupName).ThenBy(p => p.Project.Name);

        var projects = await queryable.Select(p => p.Project).ToListAsync(cancellationToken);
        return projects;
    }

    /// <summary>
    /// The environment set comes from every key in the status map, so each project is checked
    /// against every environment that any project has a status for. Any project with no supported
    /// status is omitted from its group.
    /// </summary>
    static List<ProjectGroupLiveStatus> MapProjectGroups(List<Core.Model.Projects.Project> projects, Dictionary<ApplicationInstanceCombinedId, ApplicationInstanceLiveStatus> statusMap)
    {
        // Collect all environment ids in the status map to use when mapping
        var environmentIds = statusMap.Keys.Select(x => x.EnvironmentId).ToHashSet();

        return projects.GroupByProjectGroupId().Select(group =>
                {
                    var projectLiveStatuses = new List<ProjectLiveStatus>();

                    foreach (var project in group)
                    {
                        var projectId = project.Id.ToProjectId();
                        var environmentLiveStatuses = new List<EnvironmentLiveStatus>();
                        foreach (var environmentId in environmentIds)
                        {
                            // After the space-level reduction there is at most one key for each
                            // project and environment pair, so the first match supplies its
                            // tenant. When there is no match, the tenant is null, the lookup below
                            // misses, and the status falls back to NotSupported.
                            var tenantId = statusMap.Keys.FirstOrDefault(x => x.ProjectId == projectId &&
                                                                              x.EnvironmentId == environmentId)?.TenantId;

                            var status = statusMap.GetValueOrDefault(new ApplicationInstanceCombinedId(projectId, environmentId, tenantId), ApplicationInstanceLiveStatus.NotSupported);

                            // NotSupported covers both real unsupported statuses and combinations
                            // with no instance, and both are left out of the output.
                            if (status != ApplicationInstanceLiveStatus.NotSupported)
                            {
                                environmentLiveStatuses.Add(new EnvironmentLiveStatus(
                                                                                      environmentId,
                                                                                      tenantId,
                                                                                      status.ToString()));
                            }
                        }

                        if (environmentLiveStatuses.Count != 0)
                        {
                            // Per-project source types are left empty here, because the space
                            // dashboard reports source types once, at the top level of the
                            // response.
                            projectLiveStatuses.Add(new ProjectLiveStatus(
                                                                          projectId,
                                                                          new List<Octopus.Observability.MessageContracts.Features.Kubernetes.ResourceSourceType>(),
                                                                          environmentLiveStatuses)
                                                   );
                        }
                    }

                    // A project group is still returned with an empty project list when none of
                    // its projects has a supported status.
                    return new ProjectGroupLiveStatus(
                                                      group.Key,
                                                      projectLiveStatuses);
                })
                .ToList();
    }
}
