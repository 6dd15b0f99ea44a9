using System.Data.Common;
using System.Security.Cryptography;
using NodaTime;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using Octopus.TinyTypes;

namespace Octopus.Observability.Persistence.Repositories;

// This class holds the database record definition used when we need to pass sensitive data to the database
// We don't send this data over service-to-service messages as it is sensitive and we don't want to send it over the wire.
public record ChildResourceUpdate(
    KubernetesMonitoredResourceId ResourceId,
    KubernetesMonitoredResourceId RootParentResourceId,
    KubernetesResourceName Name,
    KubernetesNamespace KubernetesNamespace,
    GroupVersionKind GroupVersionKind,
    HealthStatus HealthStatus,
    KubernetesMonitoredResourceId ParentResourceId,
    ApplicationInstanceId ApplicationInstanceId,
    ResourceSourceId ResourceSourceId,
    ResourceSourceType ResourceSourceType,
    ManifestWithSensitiveValues Manifest
);
