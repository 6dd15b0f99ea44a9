namespace Octopus.Core.Model.Kubernetes.ArgoCD;

/// <summary>How Argo CD reads an application's source.</summary>
public enum SourceType
{
    Directory,
    Helm,
    Kustomize,
    Plugin,
}
