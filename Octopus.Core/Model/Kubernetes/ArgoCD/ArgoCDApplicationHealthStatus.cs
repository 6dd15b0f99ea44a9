namespace Octopus.Core.Model.Kubernetes.ArgoCD;

/// <summary>The health Argo CD reports for an application.</summary>
public enum ArgoCDApplicationHealthStatus
{
    Unknown,
    Progressing,
    Healthy,
    Suspended,
    Degraded,
    Missing,
}
