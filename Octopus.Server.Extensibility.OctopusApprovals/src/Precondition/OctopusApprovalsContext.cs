/*
 * Execution context handed to the ITSM precondition machinery for approvals. It fixes the standard
 * template, continuous deployment and emergency flags to false. It reports change control only
 * when a resolved policy exists and the feature toggle was on at construction. It treats a
 * change-controlled runbook run as needing approval, and takes any user-given change request
 * number from the execution's variable set.
 */
using System;
using Octopus.Core.Features.Approvals;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Variables;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.Extensibility.OctopusApprovals.Precondition;

public class OctopusApprovalsContext : ItsmExecutionContext
{
    readonly ResultantApprovalPolicy? approvalPolicy;

    /// <summary>
    /// Captured once by calling the toggle func in the constructor; later toggle changes do not
    /// reach this context.
    /// </summary>
    bool isFeatureToggled;

    public OctopusApprovalsContext(
        IExecution execution,
        DeploymentEnvironmentBase environment,
        Release? release,
        Project project,
        ServerTaskId serverTaskId,
        VariableSet? variableSet,
        ResultantApprovalPolicy approvalPolicy,
        Func<bool> octopusApprovalsFeatureToggleFunc) : base(execution, environment, release, project, serverTaskId, variableSet, false, new OctopusApprovalsProviderDescriptor())
    {
        this.approvalPolicy = approvalPolicy;
        isFeatureToggled = octopusApprovalsFeatureToggleFunc()!;
    }

    public override bool IsUsingStandardChangeTemplate => false;

    public override bool IsContinuousDeploymentRecord => false;

    public override bool IsEmergencyChangeRequest => false;

    public override bool IsFeatureToggleEnabled => isFeatureToggled;

    public override bool IsChangeControlled
    {
        get => approvalPolicy != null && isFeatureToggled;
    }

    protected override bool IsRunbookRunThatRequiresApproval => IsChangeControlled;

    public override string? UserSpecifiedChangeRequestNumber
    {
        // Yields null when there is no variable set, which the builder passes when the execution
        // has no manifest variable set id.
        get => VariableSet?.Variables.ToDictionary().Get(SpecialVariables.ChangeRequestNumber);
    }

    public override string? ConnectionId => null;

    public override string GenerateShortDescription()
    {
        // A runbook run is built with no release, so this branch yields a runbook title and does
        // not reach Release.Version.
        if (Release == null && Execution is RunbookRun r)
        {
            return $"Octopus: Run {Quote(r.RunbookName ?? "unknown")} runbook to {Quote(Environment.Name)}";
        }

        // A null RunbookName becomes "unknown", but Release.Version here needs a release, which only
        // deployments supply.
        return $"Octopus: Deploy {Quote(Project.Name)} version {Release.Version} to {Quote(Environment.Name)}";
    }

    /// <summary>
    /// Wraps the text in double quotes without escaping, so Prod becomes "Prod" and a quote inside
    /// a name is left as is.
    /// </summary>
    public string Quote(string s)
    {
        return "\"" + s + "\"";
    }
}
