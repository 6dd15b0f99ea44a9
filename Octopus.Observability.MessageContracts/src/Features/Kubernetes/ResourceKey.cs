/*
 * Keys a resource by name, namespace, group and kind with record value equality; the API version
 * is not part of the key.
 */
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public record ResourceKey(KubernetesResourceName Name, KubernetesNamespace? Namespace, string Group, string Kind);
