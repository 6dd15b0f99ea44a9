/*
 * Id type for Kubernetes monitors, kept apart from the installation id type.
 */
using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Observability;

public class KubernetesMonitorId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public KubernetesMonitorId(string value) : base(value)
    {
    }
}
