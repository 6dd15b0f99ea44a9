using Octopus.Core.Model.Machines.DeploymentTargets;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Grpc;

namespace Octopus.Core.Model.Observability;

/// <summary>
/// The Kubernetes monitor of a deployment target: the agent installed in its cluster, which connects
/// as the gRPC client of its installation id.
/// </summary>
public class KubernetesMonitor(KubernetesMonitorId id, SpaceId spaceId, GrpcClientId grpcClientId, DeploymentTarget machine) : IId<KubernetesMonitorId>
{
    public KubernetesMonitorId Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public GrpcClientId GrpcClientId { get; private set; } = grpcClientId;
    public MachineId MachineId { get; private set; } = machine?.Id.ToMachineId()!;
    public KubernetesMonitorInstallationId InstallationId => GrpcClientId.Value.ToKubernetesMonitorInstallationId();
}
