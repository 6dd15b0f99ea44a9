namespace Octopus.Core.Model.Kubernetes.ArgoCD;

/// <summary>Whether an application's source in Git matches what was deployed to it (OutOfSync: drifted from Git).</summary>
public enum ArgoCDGitSyncStatusCode
{
    Unknown,
    InSync,
    OutOfSync,
}
