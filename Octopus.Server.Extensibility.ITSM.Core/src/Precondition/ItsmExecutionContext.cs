/*
 * Base type for the state that one ITSM approval check works with. It holds the execution,
 * environment, release, project, server task, variables and provider descriptor, all fixed at
 * construction. Derived contexts supply the change request settings and connection through
 * abstract members. RequiresApproval combines the base deployment rule with the derived runbook
 * rule, and the audit logger and task message contributor read it.
 */
using System;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Variables;
using Octopus.Server.MessageContracts.Features.Approvals;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition;

public abstract class ItsmExecutionContext
{
    /// <summary>
    /// The message contributor compares ServerTask.Name against these names before building any
    /// context. The property returns a new array on each read.
    /// </summary>
    public static string[] TasksThatMayRequireApproval => ["Deploy", "RunbookRun"];

    public IExecution Execution { get; }

    /// <summary>
    /// For a deployment this is the DeploymentId's string value, and for a runbook run it is its
    /// string Id. Reading it for any other execution type throws.
    /// </summary>
    public string ExecutionId =>
        Execution switch
        {
            Deployment deployment => deployment.Id.Value,
            RunbookRun runbookRun => runbookRun.Id,
            _ => throw new ArgumentOutOfRangeException(nameof(Execution))
        };

    public string ExecutionDescription => Execution switch
    {
        Deployment => "Deployment",
        RunbookRun => "Runbook run",
        _ => throw new ArgumentOutOfRangeException(nameof(Execution))
    };

    public DeploymentEnvironmentBase Environment { get; }
    public Release Release { get; }
    public Project Project { get; }
    public ServerTaskId ServerTaskId { get; }
    public VariableSet VariableSet { get; }
    public ApprovalProviderId ApprovalProviderId => ProviderDescriptor.ProviderId;
    public IItsmProviderDescriptor ProviderDescriptor { get; }
    /// <summary>
    /// An empty or whitespace-only number counts as not specified.
    /// </summary>
    public bool HasUserSpecifiedChangeRequestNumber => !string.IsNullOrWhiteSpace(UserSpecifiedChangeRequestNumber);
    public abstract bool IsUsingStandardChangeTemplate { get; }
    public abstract bool IsContinuousDeploymentRecord { get; }
    public abstract bool IsEmergencyChangeRequest { get; }
    public bool WorkNotesIsEnabled { get; }
    public abstract bool IsChangeControlled { get; }
    public abstract string UserSpecifiedChangeRequestNumber { get; }
    /// <summary>
    /// True if either rule holds. The runbook rule is left entirely to the derived class.
    /// </summary>
    public bool RequiresApproval => IsDeploymentThatRequiresApproval || IsRunbookRunThatRequiresApproval;
    /// <summary>
    /// Stays false unless a derived context overrides it.
    /// </summary>
    public virtual bool IsFeatureToggleEnabled { get; }
    /// <summary>
    /// Does not check the execution type. Any context with a non-null Release whose
    /// IsChangeControlled is true qualifies.
    /// </summary>
    bool IsDeploymentThatRequiresApproval => Release is not null && IsChangeControlled;
    protected abstract bool IsRunbookRunThatRequiresApproval { get; }
    public abstract string ConnectionId { get; }

    /// <summary>
    /// This will return a string that is suitable for use in a "Description" or "Title" field.
    /// It can be overwritten by derived ItsmExecutionContext implementations.
    /// </summary>
    public abstract string GenerateShortDescription();

    /// <summary>
    /// Stores each argument as given, with no null checks.
    /// </summary>
    protected ItsmExecutionContext(IExecution execution,
        DeploymentEnvironmentBase environment,
        Release release,
        Project project,
        ServerTaskId serverTaskId,
        VariableSet variableSet,
        bool workNotesEnabled,
        IItsmProviderDescriptor providerDescriptor)
    {
        Execution = execution;
        Environment = environment;
        Release = release;
        Project = project;
        ServerTaskId = serverTaskId;
        VariableSet = variableSet;
        WorkNotesIsEnabled = workNotesEnabled;
        ProviderDescriptor = providerDescriptor;
    }
}
