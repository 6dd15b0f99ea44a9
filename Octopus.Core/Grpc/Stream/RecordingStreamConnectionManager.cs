// Stand-in for the streams that the Kubernetes monitors and the Argo CD gateways hold open with the
// server (the agents and gateways are not rebuilt, nor is the gRPC server): what is queued for them is
// recorded, and a request that waits for their answer is recorded too and finds no stream open.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.MessageContracts.Grpc;

namespace Octopus.Core.Grpc.Stream;

public class RecordingStreamConnectionManager<TResponse, TRequest> : IStreamConnectionManager<TResponse, TRequest>, IUnaryStreamConnectionManager<TResponse, TRequest>
{
    readonly List<(StreamConnectionId ConnectionId, TRequest Message)> queued = new();

    public IReadOnlyList<(StreamConnectionId ConnectionId, TRequest Message)> Queued
    {
        get { lock (queued) return queued.ToArray(); }
    }

    public Task QueueMessage(StreamConnectionId connectionId, TRequest message, CancellationToken cancellationToken)
    {
        lock (queued) queued.Add((connectionId, message));
        return Task.CompletedTask;
    }

    public async Task<bool> TryQueueMessage(StreamConnectionId connectionId, TRequest message, CancellationToken cancellationToken)
    {
        await QueueMessage(connectionId, message, cancellationToken);
        return true;
    }

    public Task QueueMessageOnThisNode(StreamConnectionId connectionId, TRequest message, CancellationToken cancellationToken)
        => QueueMessage(connectionId, message, cancellationToken);

    public async Task<TResponse> SendUnaryMessage(StreamConnectionId connectionId, TRequest message, CancellationToken cancellationToken)
    {
        await QueueMessage(connectionId, message, cancellationToken);
        throw new StreamConnectionNotFoundException(connectionId);
    }
}
