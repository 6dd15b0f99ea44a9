/*
 * Generic contract for asynchronously creating a T from a ServiceNow connection, cancellable
 * through the token.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.ServiceNowIntegration.Domain;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Client
{
    public interface IServiceNowFactory<T>
    {
        Task<T> Create(ServiceNowIntegrationConnection connection, CancellationToken ctx);
    }
}
