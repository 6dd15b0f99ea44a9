namespace Octopus.Core.Features.Kubernetes.ArgoCD;

/// <summary>
/// The action types of the steps that update Argo CD applications. No part holds these steps, so each type is its
/// constant's name under the prefix the other built-in action types take.
/// </summary>
public static class ArgoCDActionNames
{
    public const string UpdateArgoCDApplicationImageTags = "Octopus.UpdateArgoCDApplicationImageTags";
    public const string UpdateArgoCDApplicationManifests = "Octopus.UpdateArgoCDApplicationManifests";
    public const string UpdateArgoCDAppsFromTemplate = "Octopus.UpdateArgoCDAppsFromTemplate";
    public const string UpdateArgoCDAppImages = "Octopus.UpdateArgoCDAppImages";
}
