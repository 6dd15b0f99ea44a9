/*
 * Fetches, stores and deletes Kubernetes sessions by their GUID-based session id.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.TinyTypes;

namespace Octopus.Observability.Features.Session;

/// <summary>
/// TSessionId is contravariant because it only appears as an input parameter.
/// </summary>
public interface IKubernetesSessionRepository<TSession, in TSessionId>
    where TSession : IKubernetesSession<TSessionId>
    where TSessionId : GuidTinyType
{
    Task<TSession> Get(TSessionId sessionId, CancellationToken cancellationToken);
    Task Store(TSession session, CancellationToken cancellationToken);
    Task Delete(TSessionId sessionId, CancellationToken cancellationToken);
}
