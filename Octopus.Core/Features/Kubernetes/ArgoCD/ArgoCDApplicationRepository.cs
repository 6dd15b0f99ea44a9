/*
 * Provides read-only lookups of Argo CD applications from the document store, either by
 * application id or by UID within one gateway. GetByUid builds on TryGetByUid and turns a missing
 * match into a not-found error.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Kubernetes.ArgoCD;
using Octopus.Core.Persistence;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;

namespace Octopus.Core.Features.Kubernetes.ArgoCD;

public class ArgoCDApplicationRepository(IReadOnlyDocumentStore<ArgoCDApplication, ArgoCDApplicationId> applicationDocumentStore) : IArgoCDApplicationRepository
{
    /// <summary>
    /// Passes the id straight to the store's GetAsync.
    /// </summary>
    public Task<ArgoCDApplication> Get(ArgoCDApplicationId id, CancellationToken cancellationToken)
        => applicationDocumentStore.GetAsync(id, cancellationToken);

    /// <summary>
    /// A UID is matched together with its gateway, so the same UID under another gateway refers to
    /// a different application. The ! only silences the nullable-type warning on the returned task.
    /// </summary>
    public Task<ArgoCDApplication?> TryGetByUid(Guid uid, ArgoCDGatewayId gatewayId, CancellationToken cancellationToken)
        => applicationDocumentStore.Query().Where(a => a.ArgoCDGatewayId == gatewayId && a.Uid == uid).SingleOrDefaultAsync(cancellationToken)!;

    /// <summary>
    /// A null from TryGetByUid becomes an EntityNotFoundException tagged with the ArgoCDApplication
    /// type.
    /// </summary>
    public async Task<ArgoCDApplication> GetByUid(Guid uid, ArgoCDGatewayId gatewayId, CancellationToken cancellationToken)
        => await TryGetByUid(uid, gatewayId, cancellationToken)
           ?? throw new EntityNotFoundException("Failed to find ArgoCD Application with the specified UID.").WithEntityType(typeof(ArgoCDApplication));
}
