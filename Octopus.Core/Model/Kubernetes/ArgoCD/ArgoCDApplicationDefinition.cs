using System.Collections.Generic;

namespace Octopus.Core.Model.Kubernetes.ArgoCD;

/// <summary>The parts of an Argo CD Application resource the server reads: the resources its status lists.</summary>
public class ArgoCDApplicationDefinition
{
    public ApplicationStatus Status { get; set; } = new();

    public class ApplicationStatus
    {
        public List<ApplicationResource> Resources { get; set; } = new();
    }

    public class ApplicationResource
    {
        public string Group { get; set; } = "";
        public string Version { get; set; } = "";
        public string Kind { get; set; } = "";
        public string Namespace { get; set; } = "";
        public string Name { get; set; } = "";
    }
}
