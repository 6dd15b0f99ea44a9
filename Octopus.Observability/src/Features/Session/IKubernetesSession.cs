using Octopus.TinyTypes;

namespace Octopus.Observability.Features.Session;

/// <summary>
/// Exposes the GUID-backed id that identifies a Kubernetes session.
/// </summary>
public interface IKubernetesSession<out TSessionId>
where TSessionId : GuidTinyType
{
    TSessionId SessionId { get; }
}
