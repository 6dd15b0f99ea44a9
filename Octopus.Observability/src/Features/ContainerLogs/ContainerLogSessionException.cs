/*
 * Exception the session manager throws when a container log session can't be created or found. It
 * carries the session ID it concerns, along with the message and an optional inner exception.
 */
using System;
using Octopus.Observability.MessageContracts.Features.ContainerLogs;

namespace Octopus.Observability.Features.ContainerLogs
{
    public class ContainerLogSessionException : Exception
    {
        public ContainerLogSessionId SessionId { get; }

        public ContainerLogSessionException(ContainerLogSessionId sessionId, string message) : base(message)
        {
            SessionId = sessionId;
        }

        public ContainerLogSessionException(ContainerLogSessionId sessionId, string message, Exception inner) : base(message, inner)
        {
            SessionId = sessionId;
        }
    }
}
