using System;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Kubernetes.ArgoCD;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;

namespace Octopus.Core.Features.Kubernetes.ArgoCD;

/// <summary>Reads the Argo CD applications the gateways report, by id or by their uid under a gateway.</summary>
public interface IArgoCDApplicationRepository
{
    Task<ArgoCDApplication> Get(ArgoCDApplicationId id, CancellationToken cancellationToken);
    Task<ArgoCDApplication?> TryGetByUid(Guid uid, ArgoCDGatewayId gatewayId, CancellationToken cancellationToken);
    Task<ArgoCDApplication> GetByUid(Guid uid, ArgoCDGatewayId gatewayId, CancellationToken cancellationToken);
}
