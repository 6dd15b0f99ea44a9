using System;
using Octopus.Server.Extensibility.HostServices.AI;

namespace Octopus.Core.Features.AI;

/// <summary>
/// Reads where language-model calls go from the OCTOPUS__AIClient__* settings: the AI proxy's
/// URL, or a model deployment named for direct calls.
/// </summary>
public class AIProxyConfiguration : IAIProxyConfiguration
{
    public string GetProxyUrl() => Environment.GetEnvironmentVariable("OCTOPUS__AIClient__ProxyUrl") ?? string.Empty;

    public string? GetDirectDeploymentName() => Environment.GetEnvironmentVariable("OCTOPUS__AIClient__DeploymentName");
}
