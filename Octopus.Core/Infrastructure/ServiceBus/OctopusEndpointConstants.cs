/*
 * Name of the core bus endpoint, a value an EndpointAttribute can take.
 */
namespace Octopus.Core.Infrastructure.ServiceBus
{
    public static class OctopusEndpointConstants
    {
        public const string CoreEndpoint = "CoreEndpoint";
    }
}
