/*
 * Carries the ID of the Kubernetes session whose lookup or storage failed, so callers can tell
 * which session the error is about.
 */
using System;
using Octopus.TinyTypes;

namespace Octopus.Observability.Features.Session
{
    public class KubernetesSessionException<TSessionId> : Exception
        where TSessionId : GuidTinyType
    {
        public KubernetesSessionException(TSessionId sessionId, string message) : base(message)
        {
            SessionId = sessionId;
        }

        public KubernetesSessionException(TSessionId sessionId, string message, Exception inner) : base(message, inner)
        {
            SessionId = sessionId;
        }

        public TSessionId SessionId { get; }
    }
}
