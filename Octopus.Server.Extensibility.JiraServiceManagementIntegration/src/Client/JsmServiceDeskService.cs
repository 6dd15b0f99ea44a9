/*
 * Lists service desks with one GET and returns the collection model parsed from the JSON response.
 * The client passed in sets the host and the authentication.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client.Model;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client;

public interface IJsmServiceDeskService
{
    Task<JsmCollectionModel<JsmServiceDesk>> GetAll(CancellationToken ctx);
}

internal class JsmServiceDeskService : IJsmServiceDeskService
{
    private readonly IHttpClient client;
    
    public JsmServiceDeskService(IHttpClient client)
    {
        this.client = client;
    }

    public async Task<JsmCollectionModel<JsmServiceDesk>> GetAll(CancellationToken ctx)
    {
        return await client.Get<JsmCollectionModel<JsmServiceDesk>>("/rest/servicedeskapi/servicedesk", ctx);
    }
}
