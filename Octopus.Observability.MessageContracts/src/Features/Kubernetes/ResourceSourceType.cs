/*
 * Kinds of source a resource can come from, with KubernetesMonitor as zero.
 */
namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public enum ResourceSourceType
{
    KubernetesMonitor = 0,
    ArgoCDInstance = 1,
    ArgoCDApplication = 2,
}
