/*
 * An exception that carries the id of the event session it concerns, along with a message and,
 * optionally, an inner exception.
 */
using System;
using Octopus.Observability.MessageContracts.Features.Events;

namespace Octopus.Observability.Features.Events
{
    public class EventSessionException : Exception
    {
        public EventSessionId SessionId { get; }

        public EventSessionException(EventSessionId sessionId, string message) : base(message)
        {
            SessionId = sessionId;
        }

        public EventSessionException(EventSessionId sessionId, string message, Exception inner) : base(message, inner)
        {
            SessionId = sessionId;
        }
    }
}
