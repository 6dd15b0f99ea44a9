/*
 * Builds the HTTP client that the Jira Service Management services use, starting from a stored
 * connection. It takes a plain client from the host factory, points it at the connection's base
 * URL and adds Basic credentials and a JSON Accept header. It then wraps the client in
 * RawHttpClient for the service classes.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client;

public class JsmHttpClientFactory: IJsmHttpClientFactory, IJsmFactory<IHttpClient>
{
    private readonly IOctopusHttpClientFactory clientFactory;
    
    public JsmHttpClientFactory(IOctopusHttpClientFactory clientFactory)
    {
        this.clientFactory = clientFactory;
    }
    
    public async Task<IHttpClient> Create(Connection connection, CancellationToken ctx)
    {
        await Task.CompletedTask;
        
        var jsmClient = clientFactory.CreateClient();
        
        // Throws if BaseUrl is not an absolute URI, and that includes the empty string the
        // configuration mapper stores when no URL is given.
        jsmClient.BaseAddress = new Uri(connection.BaseUrl);
        // The credentials are "username:token", and a null token leaves nothing after the colon.
        jsmClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", $"{connection.Username}:{connection.Token?.Value}".ToBase64());
        jsmClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        
        return new RawHttpClient(jsmClient);
    }
}
