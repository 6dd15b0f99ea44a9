namespace Octopus.Observability.MessageContracts.Features.Monitor;

/// <summary>An error a Kubernetes monitor reported, with its code.</summary>
public record MonitorError(MonitorErrorCode Code, string Message);
