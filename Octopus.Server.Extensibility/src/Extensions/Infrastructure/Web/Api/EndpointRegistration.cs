/*
 * Holds one route that an extension adds: its HTTP method, its path, the action type to resolve,
 * its category, the check that gates access, and an optional feature.
 */
using System;

namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api
{
    public class EndpointRegistration
    {
        /// <summary>
        /// Each argument is stored as given, without any checks.
        /// </summary>
        public EndpointRegistration(string method, string path, Type actionType, RouteCategory category, IEndpointInvocation invocation, string? feature)
        {
            Method = method;
            Path = path;
            ActionType = actionType;
            Category = category;
            Invocation = invocation;
            Feature = feature;
        }

        public string Method { get; }
        public string Path { get; }
        public Type ActionType { get; }
        public RouteCategory Category { get; }
        public IEndpointInvocation Invocation { get; }
        public string? Feature { get; }
    }
}
