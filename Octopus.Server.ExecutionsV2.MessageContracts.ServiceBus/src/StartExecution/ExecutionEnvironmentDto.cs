/*
 * Describes the environment an execution targets: its identifier and name, whether dynamic
 * infrastructure is allowed, and an optional parent environment identifier.
 */
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

public class ExecutionEnvironmentDto
{
    public ExecutionEnvironmentDto(
        DeploymentEnvironmentId id,
        string name,
        bool allowDynamicInfrastructure,
        DeploymentEnvironmentId parentEnvironmentId = null)
    {
        Id = id;
        Name = name;
        AllowDynamicInfrastructure = allowDynamicInfrastructure;
        // This is null whenever the caller leaves out the optional last argument. Readers must
        // handle a missing parent rather than assume one is set.
        ParentEnvironmentId = parentEnvironmentId;
    }

    public DeploymentEnvironmentId Id { get; private set; }
    public string Name { get; private set; }
    public bool AllowDynamicInfrastructure { get; private set; }
    public DeploymentEnvironmentId ParentEnvironmentId { get; private set; }
}
