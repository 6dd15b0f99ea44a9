using System.Collections.Generic;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

/// <summary>The endpoints of the installation, for the usage counts that target types report.</summary>
public interface IEndpointMetricContext
{
    IEnumerable<T> GetEndpoints<T>() where T : Endpoint;
}
