/*
 * Assembles a ServiceNowContext for either a deployment or a runbook run by loading the related
 * records and ServiceNow settings. Both Create overrides load the environment, the manifest
 * variable set when one is recorded, and the project. They then read the project and environment
 * extension settings stored under the servicenow-integration key. A connection is resolved only
 * when the project settings name one, and the work-notes flag comes from the integration
 * configuration store. Deployments also load their release, which supplies the project id; runbook
 * runs have no release and carry their project id directly.
 */
using System.Linq.Expressions;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Variables;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.ServiceNowIntegration.Configuration;
using Octopus.Server.Extensibility.ServiceNowIntegration.Domain;
using Octopus.Server.Extensibility.ServiceNowIntegration.Metadata;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using MessageDeploymentId = Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments.DeploymentId;
using MessageServerTaskId = Octopus.Server.MessageContracts.Features.ServerTasks.ServerTaskId;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Precondition;

using Octopus.Server.Extensibility.HostServices.Model.Environments;
using Octopus.Server.Extensibility.HostServices.Model.Projects;
using Octopus.Core.Model.Environments;

internal class ServiceNowContextBuilder : ItsmContextBuilderBase<ServiceNowContext>
{
    private readonly IProvideDeploymentEnvironmentSettingsValues environmentExtensionSettingsProvider;
    private readonly IProvideProjectSettingsValues projectExtensionSettingsProvider;
    private readonly IReadOnlyDocumentStore<Project, string> projectDocumentStore;
    private readonly IReadOnlyDocumentStore<Release, ReleaseId> releaseDocumentStore;
    private readonly IReadOnlyDocumentStore<DeploymentEnvironmentBase, string> environmentDocumentStore;
    private readonly IReadOnlyDocumentStore<VariableSet, VariableSetIdentifier> variableSetDocumentStore;
    private readonly IServiceNowIntegrationConfigurationStore serviceNowIntegrationConfigurationStore;

    public ServiceNowContextBuilder(
        IReadOnlyDocumentStore<Deployment, MessageDeploymentId> deploymentDocumentStore,
        IReadOnlyDocumentStore<RunbookRun, string> runbookRunDocumentStore,
        IProvideDeploymentEnvironmentSettingsValues environmentExtensionSettingsProvider,
        IProvideProjectSettingsValues projectExtensionSettingsProvider,
        IReadOnlyDocumentStore<Project, string> projectDocumentStore,
        IReadOnlyDocumentStore<Release, ReleaseId> releaseDocumentStore,
        IServiceNowIntegrationConfigurationStore serviceNowIntegrationConfigurationStore,
        IReadOnlyDocumentStore<DeploymentEnvironmentBase, string> environmentDocumentStore,
        IReadOnlyDocumentStore<VariableSet, VariableSetIdentifier> variableSetDocumentStore) : base(deploymentDocumentStore, runbookRunDocumentStore)
    {
        this.projectExtensionSettingsProvider = projectExtensionSettingsProvider;
        this.environmentExtensionSettingsProvider = environmentExtensionSettingsProvider;
        this.projectDocumentStore = projectDocumentStore;
        this.releaseDocumentStore = releaseDocumentStore;
        this.serviceNowIntegrationConfigurationStore = serviceNowIntegrationConfigurationStore;
        this.environmentDocumentStore = environmentDocumentStore;
        this.variableSetDocumentStore = variableSetDocumentStore;
    }

    protected override async Task<ServiceNowContext> Create(Deployment deployment, CancellationToken cancellationToken)
    {
        // The release is loaded first because the project id is read from it below.
        var release = await releaseDocumentStore.GetAsync(deployment.ReleaseId, cancellationToken);
        var environment = await environmentDocumentStore.GetAsync(deployment.EnvironmentId.Value, cancellationToken);
        // A null or empty manifest variable set id skips the lookup and leaves the context with no
        // variables, so the default title is used and no change request number can come from
        // variables.
        Core.Model.Variables.VariableSet? deploymentVariableSet = string.IsNullOrEmpty(deployment.ManifestVariableSetId)
            ? null
            : await variableSetDocumentStore.GetAsync(new VariableSetDatabaseId(deployment.ManifestVariableSetId), cancellationToken);
        var project = await projectDocumentStore.GetAsync(release.ProjectId.Value, cancellationToken);
        // Settings are keyed by project id and environment id; either may be null, and a null on
        // either side makes the context report not change controlled.
        var projectExtensionSettings = projectExtensionSettingsProvider.GetSettings<ServiceNowProjectExtensionSettings>("servicenow-integration", release.ProjectId);
        var environmentExtensionSettings = environmentExtensionSettingsProvider.GetSettings<ServiceNowEnvironmentExtensionSettings>("servicenow-integration", environment.Id);
        // When the project settings are missing or name no connection, the context gets a null
        // connection and so a null ConnectionId; otherwise the id is looked up and may still come
        // back null if no configured connection has it.
        return new ServiceNowContext(deployment, environment, release, project, deployment.TaskId.ToServerTaskId(), deploymentVariableSet, projectExtensionSettings?.ConnectionId == null ? null : GetServiceNowIntegrationConnection(projectExtensionSettings), projectExtensionSettings, environmentExtensionSettings, serviceNowIntegrationConfigurationStore.WorkNotesIsEnabled());
    }

    /// <summary>
    /// Mirrors the deployment overload but passes a null release, which makes ServiceNowContext
    /// title the change by runbook name.
    /// </summary>
    protected override async Task<ServiceNowContext> Create(RunbookRun runbookRun, CancellationToken cancellationToken)
    {
        var environment = await environmentDocumentStore.GetAsync(runbookRun.EnvironmentId.Value, cancellationToken);
        Core.Model.Variables.VariableSet? variableSet = string.IsNullOrEmpty(runbookRun.ManifestVariableSetId)
            ? null
            : await variableSetDocumentStore.GetAsync(new VariableSetDatabaseId(runbookRun.ManifestVariableSetId), cancellationToken);
        // Runbook runs name their project directly, so no release lookup is needed.
        var project = await projectDocumentStore.GetAsync(runbookRun.ProjectId.Value, cancellationToken);
        var projectExtensionSettings = projectExtensionSettingsProvider.GetSettings<ServiceNowProjectExtensionSettings>("servicenow-integration", runbookRun.ProjectId);
        var environmentExtensionSettings = environmentExtensionSettingsProvider.GetSettings<ServiceNowEnvironmentExtensionSettings>("servicenow-integration", environment.Id);
        // There is no release associated with Runbook runs.
        return new ServiceNowContext(runbookRun, environment, null, project, runbookRun.TaskId.ToServerTaskId(), variableSet, projectExtensionSettings?.ConnectionId == null ? null : GetServiceNowIntegrationConnection(projectExtensionSettings), projectExtensionSettings, environmentExtensionSettings, serviceNowIntegrationConfigurationStore.WorkNotesIsEnabled());
    }

    /// <summary>
    /// Scans the configured connections on each call and returns the first whose Id equals the
    /// project's ConnectionId, or null when none matches.
    /// </summary>
    private ServiceNowIntegrationConnection? GetServiceNowIntegrationConnection(ServiceNowProjectExtensionSettings? projectExtensionSettings)
    {
        var connections = serviceNowIntegrationConfigurationStore.GetConnections();
        return connections.FirstOrDefault(conn => conn.Id == projectExtensionSettings?.ConnectionId);
    }
}
