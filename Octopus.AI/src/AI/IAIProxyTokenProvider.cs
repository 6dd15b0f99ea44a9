/*
 * Asynchronously creates a token string for the AI proxy.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.AI;

public interface IAIProxyTokenProvider
{
    Task<string> CreateToken(CancellationToken cancellationToken);
}
