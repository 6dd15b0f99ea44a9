using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Features.Kubernetes.ArgoCD;
using Octopus.Core.Features.Kubernetes.ManifestSanitizers;
using Octopus.Core.Features.Kubernetes.Patching;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using Octopus.Server.MessageContracts.Features.Spaces;
using YamlDotNet.RepresentationModel;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace Octopus.Core.Model.Kubernetes.ArgoCD;

/// <summary>An Argo CD application that a gateway reports, with its manifest and the scopes of its sources.</summary>
public class ArgoCDApplication(
    ArgoCDApplicationId id,
    SpaceId spaceId,
    ArgoCDGatewayId argoCDGatewayId,
    string name,
    KubernetesNamespace kubernetesNamespace,
    Guid uid,
    string manifest) : IId<ArgoCDApplicationId>
{
    public ArgoCDApplicationId Id { get; } = id;
    public SpaceId SpaceId { get; } = spaceId;
    public ArgoCDGatewayId ArgoCDGatewayId { get; } = argoCDGatewayId;
    public string Name { get; } = name;
    public KubernetesNamespace KubernetesNamespace { get; } = kubernetesNamespace;
    /// <summary>The Argo CD project the application belongs to (Argo CD's own "default" unless named).</summary>
    public ArgoCDProjectName ProjectName { get; set; } = new("default");
    public Guid Uid { get; } = uid;
    public string Manifest { get; set; } = manifest;
    public ArgoCDApplicationHealthStatus HealthStatusCode { get; set; }
    public ArgoCDApplicationSyncStatus SyncStatusCode { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public List<ArgoCDApplicationSource> ApplicationSources { get; set; } = new();

    /// <summary>The distinct scopes of its sources.</summary>
    public ArgoCDApplicationScopingIds[] GetApplicationScopingIds()
        => ApplicationSources.Select(s => new ArgoCDApplicationScopingIds(s.ProjectId, s.EnvironmentId, s.TenantId)).Distinct().ToArray();

    /// <summary>Reads its manifest (YAML or JSON) as an Argo CD Application resource.</summary>
    public ArgoCDApplicationDefinition ParseApplicationManifest()
        => new DeserializerBuilder()
               .WithNamingConvention(CamelCaseNamingConvention.Instance)
               .IgnoreUnmatchedProperties()
               .Build()
               .Deserialize<ArgoCDApplicationDefinition?>(Manifest)
           ?? new ArgoCDApplicationDefinition();

    /// <summary>Its manifest as YAML; one the gateway sent as JSON is converted.</summary>
    public string GetManifestAsYaml()
        => Manifest.TrimStart().StartsWith('{') ? JsonManifestToYamlConverter.JsonToYaml(Manifest) : Manifest;

    /// <summary>The spec of its manifest as YAML, or null where the manifest has none.</summary>
    public string? GetManifestSpecAsYaml()
    {
        var stream = new YamlStream();
        stream.Load(new StringReader(Manifest));
        return stream.Documents.FirstOrDefault()?.RootNode is YamlMappingNode root && root.GetChildNodeIfExists<YamlNode>("spec") is { } spec
            ? YamlSerializers.ObservabilityYamlSerializer().Serialize(PatchApplicator.ToYaml(PatchApplicator.ToJson(spec)))
            : null;
    }
}
