/*
 * Thrown when no stream is open for a connection id; the id stays on the exception for handlers.
 */
using System;
using Octopus.Server.MessageContracts.Grpc;

namespace Octopus.Core.Grpc.Stream;

public class StreamConnectionNotFoundException(StreamConnectionId connectionId)
    : Exception($"No stream connection {connectionId} is open with the server.")
{
    public StreamConnectionId ConnectionId { get; } = connectionId;
}
