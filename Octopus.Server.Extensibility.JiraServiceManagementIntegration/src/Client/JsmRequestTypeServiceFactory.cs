/*
 * Creates a request type service for a connection by asking the Jsm HTTP client factory for a
 * configured client and wrapping it. Nothing is cached, so each call builds a new client.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client;

internal interface IIJsmRequestTypeServiceFactory
{
    Task<IJsmRequestTypeService> Create(Connection connection, CancellationToken ctx);
}

internal class JsmRequestTypeServiceFactory : IIJsmRequestTypeServiceFactory, IJsmFactory<IJsmRequestTypeService>
{
    private readonly IJsmHttpClientFactory clientFactory;

    public JsmRequestTypeServiceFactory(IJsmHttpClientFactory clientFactory)
    {
        this.clientFactory = clientFactory;
    }

    public async Task<IJsmRequestTypeService> Create(Connection connection, CancellationToken ctx)
    {
        await Task.CompletedTask;
        
        // Errors from client creation, such as a base URL that is not a valid URI, come out of
        // this await.
        var rawClient = await clientFactory.Create(connection, ctx);
        
        return new JsmRequestTypeService(rawClient);
    }
}
