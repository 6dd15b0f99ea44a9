using System.Text.Json.Nodes;
using Octopus.Core.Features.Kubernetes.ManifestSanitizers;
using Octopus.Core.Features.Kubernetes.Patching;

namespace Octopus.Core.Features.Kubernetes.ArgoCD;

/// <summary>The Argo CD gateway sends manifests as JSON; they are shown as YAML, written as the live-status manifests are.</summary>
public static class JsonManifestToYamlConverter
{
    public static string JsonToYaml(string json)
        => string.IsNullOrEmpty(json) ? json : YamlSerializers.ObservabilityYamlSerializer().Serialize(PatchApplicator.ToYaml(JsonNode.Parse(json)));
}
