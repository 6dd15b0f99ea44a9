/*
 * Builds a service desk service for a connection: it asks the HTTP client factory for a client for
 * that connection and wraps the client in a new service. Each call creates a new client and
 * service, and nothing is cached.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Precondition;

internal class JsmServiceDeskServiceFactory : IJsmServiceDeskServiceFactory
{
    private readonly IJsmHttpClientFactory clientFactory;


    public JsmServiceDeskServiceFactory(IJsmHttpClientFactory clientFactory)
    {
        this.clientFactory = clientFactory;
    }

    public async Task<IJsmServiceDeskService> Create(Connection connection, CancellationToken ctx)
    {
        await Task.CompletedTask;
        var client = await clientFactory.Create(connection, ctx);
        return new JsmServiceDeskService(client);
    }
}
