/*
 * Parses an applied manifest with ManifestParser, strips cluster-set metadata with the injected
 * ManifestNormalizer, then drops the root status mapping.
 */
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Tenants;
using YamlDotNet.RepresentationModel;

namespace Octopus.Core.Features.Kubernetes.ManifestSanitizers;

/// <summary>Reads a manifest that a deployment applied, as live status keeps it: normalized, without a status (the cluster's, not applied).</summary>
public class AppliedManifestProcessor(ManifestNormalizer manifestNormalizer)
{
    public (KubernetesResourceDetails Details, YamlMappingNode Yaml) ParseAndProcessManifest(
        ManifestWithSensitiveValues manifest,
        string? kubernetesNamespace,
        ProjectId projectId,
        DeploymentEnvironmentId environmentId,
        TenantId? tenantId)
    {
        // Throws FormatException when the manifest lacks a mapping, apiVersion, kind or
        // metadata.name; the given namespace applies only when the manifest names none.
        var (details, yaml) = ManifestParser.ParseManifest(manifest, kubernetesNamespace);
        manifestNormalizer.Normalize(details, yaml);
        // Only the root's status key is removed, and nothing happens when it is absent.
        yaml.Children.Remove(new YamlScalarNode("status"));
        return (details, yaml);
    }
}
