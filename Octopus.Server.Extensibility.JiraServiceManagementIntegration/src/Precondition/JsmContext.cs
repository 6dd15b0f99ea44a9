/*
 * Carries the Jira Service Management settings for one deployment or runbook run through the
 * shared ITSM precondition logic. It adds the connection and the project and environment extension
 * settings to the base execution context, and fixes the provider descriptor to JSM. On that data
 * it decides whether change control applies, which runbooks need approval and which change request
 * number the user supplied. It also builds the change summary, which a prefixed "summary" variable
 * can override.
 */
using System.Linq;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Variables;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Metadata;
using Octopus.Server.MessageContracts.Features.Itsm;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Precondition
{
    public class JsmContext : ItsmExecutionContext
    {
        /// <summary>
        /// Every instance gets a fresh JsmProviderDescriptor, so callers cannot pick a different
        /// provider.
        /// </summary>
        public JsmContext(IExecution execution,
                          DeploymentEnvironmentBase environment,
                          Release? release,
                          Project? project,
                          ServerTaskId serverTaskId,
                          VariableSet? variableSet,
                          Connection? connectionParameters,
                          JsmProjectExtensionSettings? projectExtensionSettings,
                          JsmEnvironmentExtensionSettings? environmentExtensionSettings,
                          bool workNotesIsEnabled
            )
            : base(
                  execution,
                  environment,
                  release,
                  project,
                  serverTaskId,
                  variableSet,
                  workNotesIsEnabled,
                   new JsmProviderDescriptor()
            )
        {
            ConnectionParameters = connectionParameters;
            ProjectExtensionSettings = projectExtensionSettings;
            EnvironmentExtensionSettings = environmentExtensionSettings;
        }

        public Connection? ConnectionParameters { get; }

        public JsmProjectExtensionSettings? ProjectExtensionSettings { get; }

        public JsmEnvironmentExtensionSettings? EnvironmentExtensionSettings { get; }

        //No standard templates in JSM.
        public override bool IsUsingStandardChangeTemplate => false;

        // Set to default false by the extensions
        public override bool IsContinuousDeploymentRecord => false;
        public override bool IsEmergencyChangeRequest => false;

        // Change controlled only when both environment and project extension settings enable it
        public override bool IsChangeControlled => EnvironmentExtensionSettings is not null &&
                                                    ProjectExtensionSettings is not null &&
                                                    EnvironmentExtensionSettings.ChangeControlled &&
                                                    ProjectExtensionSettings.ChangeControlled;

        /// <summary>
        /// True only for a runbook run under change control whose runbook id is listed in the
        /// project settings. Deployments always return false here.
        /// </summary>
        protected override bool IsRunbookRunThatRequiresApproval
        {
            get
            {
                if (!IsChangeControlled)
                    return false;

                if (Execution is RunbookRun runbookRun)
                {
                    // ProjectExtensionSettings is known to be non-null because IsChangeControlled
                    // returned true above.
                    return ProjectExtensionSettings!.RunbookIds.Contains(runbookRun.RunbookId);
                }

                return false;
            }
        }

        /// <summary>
        /// The execution's first JSM change request setting takes priority. If there is none, or it
        /// is not a JiraServiceManagementChangeRequestSettings, the change request number variable
        /// is used. With no variable set the result is null.
        /// </summary>
        public override string? UserSpecifiedChangeRequestNumber => Execution.ChangeRequestSettings?.FirstOrDefault(c =>
        {
            return c.Type == ChangeRequestSettingsType.JiraServiceManagement;
        }) is JiraServiceManagementChangeRequestSettings jsmSettings ? jsmSettings.IssueNumber : (VariableSet?.Variables.ToDictionary().Get(SpecialVariables.ChangeRequestNumber));

        public override string? ConnectionId => ConnectionParameters?.Id;

        /// <summary>
        /// The summary is chosen in this order: a runbook description for release-less runbook
        /// runs, then a default deploy text when there are no variables, then the first non-blank
        /// prefixed "summary" variable, and finally the same default deploy text.
        /// </summary>
        public override string GenerateShortDescription()
        {
            if (Release is null)
            {
                if (Execution is RunbookRun run)
                {
                    return $"Octopus: Run {Quote(run.RunbookName ?? "unknown")} runbook to {Quote(Environment.Name)}";
                }
            }

            if (VariableSet is null)
            {
                return $"Octopus: Deploy {Quote(Project.Name)} version {Release!.Version} to {Quote(Environment.Name)}";
            }

            var variables = VariableSet.Variables.ToDictionary();

            foreach (var variable in variables)
            {
                // Extracts field names the same way as JsmChangeRequestFactory. The match on
                // "summary" is case-sensitive, and a blank value is skipped so a later match or
                // the default can apply.
                if (variable.Key.StartsWith(SpecialVariables.JiraServiceManagementVariablePrefix))
                {
                    var startIndex = variable.Key.IndexOf('[');
                    var endIndex = variable.Key.LastIndexOf(']');
                    if (startIndex != -1 && endIndex > startIndex)
                    {
                        var fieldName = variable.Key.Substring(startIndex + 1, endIndex - startIndex - 1);
                        if ("summary".Equals(fieldName))
                        {
                            var summary = variables.Get(variable.Key);
                            if (!string.IsNullOrWhiteSpace(summary))
                            {
                                return summary;
                            }
                        }
                    }
                }
            }

            return $"Octopus: Deploy {Quote(Project.Name)} version {Release!.Version} to {Quote(Environment.Name)}";
        }

        /// <summary>
        /// Adds double quotes without escaping any quotes already inside, so Web becomes "Web".
        /// </summary>
        public string Quote(string s)
        {
            return "\"" + s + "\"";
        }
    }
}
