/*
 * Checks the runtime types of endpoints and resources for mappers, and throws an ArgumentException
 * that names the expected and actual types.
 */
using System;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

public static class MapEndpointHelper
{
    /// <summary>
    /// A null resource also throws, and the message reports it as "null".
    /// </summary>
    public static T CastEndpointResource<T>(EndpointResource resource) where T : EndpointResource
        => resource as T ?? throw new ArgumentException($"Expected an endpoint resource of type {typeof(T).Name}, but got {resource?.GetType().Name ?? "null"}.");

    public static void AssertEndpointIsCorrectType<T>(Endpoint endpoint) where T : Endpoint
    {
        if (endpoint is not T)
            throw new ArgumentException($"Expected an endpoint of type {typeof(T).Name}, but got {endpoint.GetType().Name}.");
    }
}
