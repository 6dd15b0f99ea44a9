using System;

namespace Octopus.Core.Features.Kubernetes.ArgoCD;

/// <summary>Links into an Argo CD instance's web UI.</summary>
public class ArgoCDInstanceLinks(Uri webUiUri)
{
    /// <summary>The page of an application (its namespace is the one its Application resource is in).</summary>
    public string ApplicationDetails(string applicationName, string applicationNamespace)
        => $"{webUiUri.ToString().TrimEnd('/')}/applications/{Uri.EscapeDataString(applicationNamespace)}/{Uri.EscapeDataString(applicationName)}";
}
