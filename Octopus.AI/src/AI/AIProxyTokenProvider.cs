using System;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.AI;

/// <summary>
/// The token the server presents to the AI proxy, from the OCTOPUS__AIClient__ProxyToken setting.
/// </summary>
public class AIProxyTokenProvider : IAIProxyTokenProvider
{
    public Task<string> CreateToken(CancellationToken cancellationToken)
        => Task.FromResult(Environment.GetEnvironmentVariable("OCTOPUS__AIClient__ProxyToken")
                           ?? throw new InvalidOperationException("OCTOPUS__AIClient__ProxyToken environment variable is required for AI proxy mode"));
}
