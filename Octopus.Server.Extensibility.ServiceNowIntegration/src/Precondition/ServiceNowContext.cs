/*
 * Carries everything one ServiceNow-controlled deployment or runbook run needs: the execution,
 * environment, optional release and variable set, the resolved connection, and the project and
 * environment ServiceNow settings. The shared ITSM base reads its overridden flags to decide
 * whether the execution is change controlled, emergency, standard or continuous, and which change
 * request number the user supplied. GetChangeType and GenerateShortDescription turn the same state
 * into the type and title of a new change request.
 */
using System.Linq.Expressions;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Variables;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.ServiceNowIntegration.Domain;
using Octopus.Server.Extensibility.ServiceNowIntegration.Metadata;
using Octopus.Server.MessageContracts.Features.Itsm;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Precondition;

public class ServiceNowContext : ItsmExecutionContext
{
    public ServiceNowContext(IExecution execution, DeploymentEnvironmentBase environment, Release? release, Project project,
        ServerTaskId serverTaskId, VariableSet? variableSet,
        ServiceNowIntegrationConnection? connectionParameters,
        ServiceNowProjectExtensionSettings? projectExtensionSettings,
        ServiceNowEnvironmentExtensionSettings? environmentExtensionSettings,
        bool workNotesIsEnabled)
        : base(execution, environment, release, project, serverTaskId, variableSet, workNotesIsEnabled,
            new ServiceNowProviderDescriptor())
    {
        ConnectionParameters = connectionParameters;
        ProjectExtensionSettings = projectExtensionSettings;
        EnvironmentExtensionSettings = environmentExtensionSettings;
    }

    public ServiceNowIntegrationConnection? ConnectionParameters { get; }
    public ServiceNowProjectExtensionSettings? ProjectExtensionSettings { get; }
    public ServiceNowEnvironmentExtensionSettings? EnvironmentExtensionSettings { get; }

    /// <summary>
    /// Any non-null template name, even an empty one, counts as using a standard template here.
    /// </summary>
    public override bool IsUsingStandardChangeTemplate => ProjectExtensionSettings?.StandardChangeTemplateName != null;

    /// <summary>
    /// True only when the project's automatic transition target is Review or Closed and a standard
    /// template is named; missing project settings make the pattern fail, giving false.
    /// </summary>
    public override bool IsContinuousDeploymentRecord => ProjectExtensionSettings?.AutomaticStateTransitionTarget is
        StateTransitionTarget.Review or StateTransitionTarget.Closed &&
                                                         IsUsingStandardChangeTemplate;

    /// <summary>
    /// Only the first ServiceNow-typed entry in the execution's change request settings is checked,
    /// and it must be a ServiceNowChangeRequestSettings with IsEmergencyChange set.
    /// </summary>
    public override bool IsEmergencyChangeRequest => Execution.ChangeRequestSettings?.FirstOrDefault(c => c.Type == ChangeRequestSettingsType.ServiceNowSetting) is ServiceNowChangeRequestSettings { IsEmergencyChange: true };

    public override bool IsChangeControlled
    {
        get
        {
            // Both the environment and the project must opt in; absent settings on either side
            // mean the execution is not change controlled.
            if (EnvironmentExtensionSettings == null || ProjectExtensionSettings == null)
                return false;
            return EnvironmentExtensionSettings.ChangeControlled && ProjectExtensionSettings.ChangeControlled;
        }
    }

    protected override bool IsRunbookRunThatRequiresApproval
    {
        get
        {
            if (!IsChangeControlled) return false;

            // IsChangeControlled has already ensured ProjectExtensionSettings is non-null here;
            // only runbooks listed in the project's RunbookIds need approval.
            return Execution is RunbookRun runbookRun &&
                   ProjectExtensionSettings.RunbookIds.Contains(runbookRun.RunbookId);
        }
    }

    public override string? UserSpecifiedChangeRequestNumber
    {
        get
        {
            var serviceNowChangeRequestSettings = Execution.ChangeRequestSettings?.FirstOrDefault(c => c.Type == ChangeRequestSettingsType.ServiceNowSetting) as ServiceNowChangeRequestSettings;
            // If the deployment is _not_ running a runbook that the ExecutionChangeRequestSettings applies to, we fall back to the ChangeRequestNumber variable.
            return serviceNowChangeRequestSettings?.ChangeRequestNumber ??
                   VariableSet?.Variables.ToDictionary().Get(SpecialVariables.ChangeRequestNumber);
        }
    }

    public override string? ConnectionId => ConnectionParameters?.Id;

    public string GetChangeType()
    {
        // Emergency wins over Standard, so an emergency run on a project with a template is still
        // typed Emergency; only a non-empty template name yields Standard.
        if (IsEmergencyChangeRequest) return "Emergency";
        if (!string.IsNullOrEmpty(ProjectExtensionSettings?.StandardChangeTemplateName)) return "Standard";
        return "Normal";
    }

    public override string GenerateShortDescription()
    {
        // A run without a release is titled by its runbook, e.g. Octopus: Run "Backup" runbook to
        // "Prod"; a missing runbook name shows as "unknown".
        if (Release is null)
        {
            if (Execution is RunbookRun runbookRun)
            {
                return $"Octopus: Run {Quote(runbookRun.RunbookName ?? "unknown")} runbook to {Quote(Environment.Name)}";
            }
        }

        // Without a snapshot variable set no override can exist, so the default deployment title
        // is used.
        if (VariableSet is null)
        {
            return $"Octopus: Deploy {Quote(Project.Name)} version {Release!.Version} to {Quote(Environment.Name)}";
        }

        var variables = VariableSet.Variables.ToDictionary();
        foreach (var key in variables)
        {
            var keyValue = key.Key;
            if (keyValue.StartsWith(SpecialVariables.ServiceNowVariablePrefix))
            {
                var indexOfOpenSquare = keyValue.IndexOf('[');
                var indexOfCloseSquare = keyValue.LastIndexOf(']');
                if (indexOfOpenSquare != -1 && indexOfCloseSquare > indexOfOpenSquare)
                {
                    var fieldName = keyValue.Substring(indexOfOpenSquare + 1,
                        indexOfCloseSquare - indexOfOpenSquare - 1);
                    // The first short_description field with a non-blank value wins; blank values
                    // fall through to the default title.
                    if (fieldName == "short_description")
                    {
                        var fieldValue = variables.Get(keyValue);
                        if (!string.IsNullOrWhiteSpace(fieldValue))
                        {
                            return fieldValue;
                        }
                    }
                }
            }
        }

        // Default title, e.g. Octopus: Deploy "Web" version 1.4.0 to "Prod", with the names
        // wrapped in double quotes by Quote.
        return $"Octopus: Deploy {Quote(Project.Name)} version {Release!.Version} to {Quote(Environment.Name)}";
    }

    public string Quote(string s)
    {
        return $"\"{s}\"";
    }
}
