/*
 * Records the Git sync status of one Argo CD application's source.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;

namespace Octopus.Core.Model.Kubernetes.ArgoCD;

/// <summary>How an Argo CD application's source compares with its Git repository.</summary>
public class ArgoCDApplicationSourceGitState(ArgoCDApplicationSourceGitStateId id, ArgoCDApplicationId argoCDApplicationId, ArgoCDGitSyncStatusCode gitSyncStatusCode) : IId<ArgoCDApplicationSourceGitStateId>
{
    /// <summary>
    /// The id and the application are fixed at construction. Only GitSyncStatusCode can be set
    /// afterwards, so status updates change this record in place.
    /// </summary>
    public ArgoCDApplicationSourceGitStateId Id { get; } = id;
    public ArgoCDApplicationId ArgoCDApplicationId { get; } = argoCDApplicationId;
    public ArgoCDGitSyncStatusCode GitSyncStatusCode { get; set; } = gitSyncStatusCode;
}
