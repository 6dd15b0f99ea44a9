/*
 * Exception that carries the ResourceEventsSessionId it concerns; both constructors set it along
 * with the message, and the second also wraps an inner exception.
 */
using System;
using Octopus.Observability.MessageContracts.Features.Events;

namespace Octopus.Observability.Features.Events;

public class ResourceEventsSessionException : Exception
{
    public ResourceEventsSessionId SessionId { get; }

    public ResourceEventsSessionException(ResourceEventsSessionId sessionId, string message) : base(message)
    {
        SessionId = sessionId;
    }

    public ResourceEventsSessionException(ResourceEventsSessionId sessionId, string message, Exception inner) : base(message, inner)
    {
        SessionId = sessionId;
    }
}
