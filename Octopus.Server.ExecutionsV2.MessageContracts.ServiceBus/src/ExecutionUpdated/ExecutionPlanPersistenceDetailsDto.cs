/*
 * Holds everything needed to persist an initialised execution plan: the execution, type and
 * project identifiers, the distinct acquired package and Git resource IDs, the step log contexts,
 * the variables and the deployment state. The constructor assigns each argument to a get-only
 * property with no validation or copying. The sets, the list and the variable collection therefore
 * stay shared with whoever built them.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Variables;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.ExecutionUpdated;

public class ExecutionPlanPersistenceDetailsDto
{
    public ExecutionPlanPersistenceDetailsDto(ModellingExecutionId executionId, ExecutionType executionType, ProjectId projectId, HashSet<string> uniqueAcquiredPackageIds,
        HashSet<string> uniqueAcquiredGitResourceIds, ExecutionPlanLogContextDto executionPlanLogContext, VariableCollection variableCollection,
        DeploymentStateDto deploymentStateDto)
    {
        ExecutionId = executionId;
        ExecutionType = executionType;
        ProjectId = projectId;
        UniqueAcquiredPackageIds = uniqueAcquiredPackageIds;
        UniqueAcquiredGitResourceIds = uniqueAcquiredGitResourceIds;
        ExecutionPlanLogContext = executionPlanLogContext;
        VariableCollection = variableCollection;
        DeploymentStateDto = deploymentStateDto;
    }

    public ModellingExecutionId ExecutionId { get; }
    public ExecutionType ExecutionType { get; }
    public ProjectId ProjectId { get; }
    /// <summary>
    /// The HashSet keeps each package ID only once, using whatever comparer the set was created
    /// with.
    /// </summary>
    public HashSet<string> UniqueAcquiredPackageIds { get; }
    public HashSet<string> UniqueAcquiredGitResourceIds { get; }
    public ExecutionPlanLogContextDto ExecutionPlanLogContext { get; }
    public VariableCollection VariableCollection { get; }
    public DeploymentStateDto DeploymentStateDto { get; }
}
