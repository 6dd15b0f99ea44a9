/*
 * Endpoint name constants. Each string is produced by nameof and equals its member name, so
 * renaming a member also changes its string value.
 */
namespace Octopus.ServiceBus.Abstractions;

public static class EndpointNames
{
    public const string CoreEndpoint = nameof(CoreEndpoint);
    public const string ExecutionsEndpoint = nameof(ExecutionsEndpoint);
    public const string AtMostOnceExecutionsEndpoint = nameof(AtMostOnceExecutionsEndpoint);
    public const string LowDbUsageExecutionsEndpoint = nameof(LowDbUsageExecutionsEndpoint);
    public const string MessageBusEndpoint = nameof(MessageBusEndpoint);
    public const string LongRunningNetworkBoundAtMostOnceEndpoint = nameof(LongRunningNetworkBoundAtMostOnceEndpoint);
}
