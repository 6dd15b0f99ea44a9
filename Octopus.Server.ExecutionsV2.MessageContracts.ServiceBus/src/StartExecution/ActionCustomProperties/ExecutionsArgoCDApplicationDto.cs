/*
 * Immutable positional record carrying an Argo CD application's identity, namespace, repository
 * URLs, manifest, default registry, gateway, web UI address, staleness flag and source count.
 */
using System;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.ActionCustomProperties;

/// <summary>
/// Record equality compares RepoUrls by array reference, not element by element.
/// </summary>
public record ExecutionsArgoCDApplicationDto(
    string Id,
    string Name,
    KubernetesNamespace KubernetesNamespace,
    Uri[] RepoUrls,
    string Manifest,
    string DefaultRegistry,
    ArgoCDGatewayId ArgoCDGatewayId,
    string WebUIUri,
    bool IsStale,
    int SourceCount
);
