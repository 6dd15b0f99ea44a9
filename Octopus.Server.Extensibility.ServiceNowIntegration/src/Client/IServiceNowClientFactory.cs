/*
 * Contract for asynchronously building an IHttpClient that talks to the ServiceNow instance
 * described by one connection, cancellable through the token.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.ServiceNowIntegration.Domain;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Client
{
    public interface IServiceNowClientFactory
    {
        Task<IHttpClient> Create(ServiceNowIntegrationConnection connection, CancellationToken ctx);
    }
}
