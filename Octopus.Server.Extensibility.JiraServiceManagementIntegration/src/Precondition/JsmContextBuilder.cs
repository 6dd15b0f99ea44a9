/*
 * Builds the Jira Service Management context for a deployment or a runbook run by loading the
 * stored records it refers to and then reading the JSM extension settings for its project and
 * environment. A deployment first loads its release and then finds the project through the
 * release's project id. A runbook run follows the same steps with its own project id and no
 * release. In both cases the connection comes from the connection id in the project settings. It
 * stays null when the settings or that id are missing, or when no configured connection has that
 * id.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Variables;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.HostServices.Model.Environments;
using Octopus.Server.Extensibility.HostServices.Model.Projects;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Metadata;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Precondition;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Precondition
{
    /// <summary>
    /// Loads everything needed to build a JsmContext for a deployment or a runbook run. Both kinds
    /// of execution read their settings under the same singleton configuration id.
    /// </summary>
    class JsmContextBuilder : ItsmContextBuilderBase<JsmContext>
    {
        /// <summary>
        /// Reads the per-environment JSM settings, keyed by the singleton configuration id and an
        /// environment id.
        /// </summary>
        private readonly IProvideDeploymentEnvironmentSettingsValues environmentExtensionSettingsProvider;
        /// <summary>
        /// Reads the per-project JSM settings, keyed by the singleton configuration id and a
        /// project id.
        /// </summary>
        private readonly IProvideProjectSettingsValues projectExtensionSettingsProvider;
        private readonly IReadOnlyDocumentStore<Project, string> projectDocumentStore;
        private readonly IReadOnlyDocumentStore<Release, ReleaseId> releaseDocumentStore;
        private readonly IReadOnlyDocumentStore<DeploymentEnvironmentBase, string> environmentDocumentStore;
        private readonly IReadOnlyDocumentStore<VariableSet, VariableSetIdentifier> variableSetDocumentStore;
        /// <summary>
        /// Supplies both the list of configured connections and the work-notes flag passed into
        /// each context.
        /// </summary>
        private readonly IJiraServiceManagementIntegrationConfigurationStore configurationStore;

        /// <summary>
        /// The deployment and runbook run stores go only to the base class; every other store is
        /// kept here for the two Create overloads.
        /// </summary>
        public JsmContextBuilder(IReadOnlyDocumentStore<Deployment, DeploymentId> deploymentDocumentStore,
                                 IReadOnlyDocumentStore<RunbookRun, string> runbookRunDocumentStore,
                                 IProvideDeploymentEnvironmentSettingsValues environmentExtensionSettingsProvider,
                                 IProvideProjectSettingsValues projectExtensionSettingsProvider,
                                 IReadOnlyDocumentStore<Project, string> projectDocumentStore,
                                 IReadOnlyDocumentStore<Release, ReleaseId> releaseDocumentStore,
                                 IJiraServiceManagementIntegrationConfigurationStore configurationStore,
                                 IReadOnlyDocumentStore<DeploymentEnvironmentBase, string> environmentDocumentStore,
                                 IReadOnlyDocumentStore<VariableSet, VariableSetIdentifier> variableSetDocumentStore)
            : base(deploymentDocumentStore, runbookRunDocumentStore)
        {
            this.projectExtensionSettingsProvider = projectExtensionSettingsProvider;
            this.environmentExtensionSettingsProvider = environmentExtensionSettingsProvider;
            this.projectDocumentStore = projectDocumentStore;
            this.releaseDocumentStore = releaseDocumentStore;
            this.configurationStore = configurationStore;
            this.environmentDocumentStore = environmentDocumentStore;
            this.variableSetDocumentStore = variableSetDocumentStore;
        }

        protected override async Task<JsmContext> Create(Deployment deployment, CancellationToken cancellationToken)
        {
            // The release is loaded first because both the project lookup and the project settings
            // lookup below use its project id.
            var release = await releaseDocumentStore.GetAsync(deployment.ReleaseId, cancellationToken);
            // The environment is loaded so that its Id can key the environment settings and so
            // that the context can show its name.
            var environment = await environmentDocumentStore.GetAsync(deployment.EnvironmentId.Value, cancellationToken);
            // An empty manifest variable set id yields a null variable set, which makes the
            // context skip field variables and the summary override.
            var deploymentVariableSet = string.IsNullOrEmpty(deployment.ManifestVariableSetId) 
                                            ? null 
                                            : await variableSetDocumentStore.GetAsync(new VariableSetDatabaseId(deployment.ManifestVariableSetId), cancellationToken);
            // The project is found through the release because a deployment is reached by its
            // release.
            var project = await projectDocumentStore.GetAsync(release.ProjectId.Value, cancellationToken);

            // The result is treated as nullable below, so a project without JSM settings gives a
            // context with null project settings and no connection.
            var projectExtensionSettings = projectExtensionSettingsProvider.GetSettings<JsmProjectExtensionSettings>(JiraServiceManagementIntegrationConfigurationStore.SingletonId, release.ProjectId);
            // Keyed by the loaded environment's Id, so the environment settings match the
            // environment object placed in the context.
            var environmentExtensionSettings = environmentExtensionSettingsProvider.GetSettings<JsmEnvironmentExtensionSettings>(JiraServiceManagementIntegrationConfigurationStore.SingletonId, environment.Id);

            // Connection argument: when the settings or their ConnectionId are null, GetConnection
            // is skipped and null is passed. Otherwise GetConnection can still return null when no
            // configured connection matches. For example, with settings naming "c1" and
            // connections c1 and c2, c1 is passed, while "c3" gives null. The work-notes flag is
            // read now, so the context keeps the value it had at build time.
            return new JsmContext(deployment,
                                  environment,
                                  release,
                                  project,
                                  deployment.TaskId.ToServerTaskId(),
                                  deploymentVariableSet,
                                  projectExtensionSettings?.ConnectionId == null ? null : GetConnection(projectExtensionSettings),
                                  projectExtensionSettings,
                                  environmentExtensionSettings,
                                  configurationStore.WorkNotesIsEnabled());
        }

        /// <summary>
        /// Runbook runs carry their own project id, and no release is loaded for them.
        /// </summary>
        protected override async Task<JsmContext> Create(RunbookRun runbookRun, CancellationToken cancellationToken)
        {
            // The environment is loaded by the run's environment id and later keys the environment
            // settings, as for deployments.
            var environment = await environmentDocumentStore.GetAsync(runbookRun.EnvironmentId.Value, cancellationToken);
            // The same empty-id rule as for deployments applies: no manifest variable set id means
            // no variable set, so there is no summary override or field variables.
            var variableSet = string.IsNullOrEmpty(runbookRun.ManifestVariableSetId)
                                ? null
                                : await variableSetDocumentStore.GetAsync(new VariableSetDatabaseId(runbookRun.ManifestVariableSetId), cancellationToken);

            var project = await projectDocumentStore.GetAsync(runbookRun.ProjectId.Value, cancellationToken);

            // The project settings are keyed by the run's own project id, because there is no
            // release to read it from.
            var projectExtensionSettings = projectExtensionSettingsProvider.GetSettings<JsmProjectExtensionSettings>(JiraServiceManagementIntegrationConfigurationStore.SingletonId, runbookRun.ProjectId);
            var environmentExtensionSettings = environmentExtensionSettingsProvider.GetSettings<JsmEnvironmentExtensionSettings>(JiraServiceManagementIntegrationConfigurationStore.SingletonId, environment.Id);

            // Passing a null release sends JsmContext.GenerateShortDescription down its runbook
            // branch, which names the runbook and the environment.
            return new JsmContext(runbookRun,
                                  environment,
                                  null, //RunbookRuns have no release
                                  project,
                                  runbookRun.TaskId.ToServerTaskId(),
                                  variableSet,
                                  projectExtensionSettings?.ConnectionId == null ? null : GetConnection(projectExtensionSettings),
                                  projectExtensionSettings,
                                  environmentExtensionSettings,
                                  configurationStore.WorkNotesIsEnabled());
        }

        /// <summary>
        /// The configured connections are read again on each call. The first connection whose Id
        /// equals the settings' ConnectionId is returned, so if ids are duplicated, the earlier
        /// entry wins.
        /// </summary>
        private Connection? GetConnection(JsmProjectExtensionSettings projectExtensionSettings)
        {
            return this.configurationStore.GetConnections().FirstOrDefault(conn => conn.Id == projectExtensionSettings.ConnectionId);
        }
    }
}
