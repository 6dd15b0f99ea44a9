using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.MessageContracts.Grpc;

namespace Octopus.Core.Grpc.Stream;

/// <summary>Sends a request to a gateway on the stream it holds open and waits for its answer.</summary>
public interface IUnaryStreamConnectionManager<TResponse, TRequest>
{
    Task<TResponse> SendUnaryMessage(StreamConnectionId connectionId, TRequest message, CancellationToken cancellationToken);
}
