namespace Octopus.Core.Model.Kubernetes.ArgoCD;

/// <summary>Whether Argo CD has applied an application's target state to its cluster.</summary>
public enum ArgoCDApplicationSyncStatus
{
    Unknown,
    Synced,
    OutOfSync,
}
