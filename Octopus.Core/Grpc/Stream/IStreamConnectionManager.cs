using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.MessageContracts.Grpc;

namespace Octopus.Core.Grpc.Stream;

/// <summary>Queues the server's messages for an agent or gateway on the stream it holds open.</summary>
public interface IStreamConnectionManager<TResponse, TRequest>
{
    /// <summary>Throws <see cref="StreamConnectionNotFoundException"/> when the stream is not open.</summary>
    Task QueueMessage(StreamConnectionId connectionId, TRequest message, CancellationToken cancellationToken);

    Task<bool> TryQueueMessage(StreamConnectionId connectionId, TRequest message, CancellationToken cancellationToken);

    /// <summary>Queues the message for a stream held with this server node only.</summary>
    Task QueueMessageOnThisNode(StreamConnectionId connectionId, TRequest message, CancellationToken cancellationToken);
}
