/*
 * Reads Jira issue types and one service desk's request types through an HTTP client that is
 * already bound to a single connection. Each call is a single GET whose JSON body is returned as
 * the requested model type.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client.Model;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client;

internal interface IJsmRequestTypeService
{
    Task<JsmIssueType[]> GetAllIssueTypes(CancellationToken ctx);
    Task<JsmCollectionModel<JsmRequestType>> GetAllRequestTypes(string serviceDeskId, CancellationToken ctx);
}

internal class JsmRequestTypeService : IJsmRequestTypeService
{
    private readonly IHttpClient client;

    public JsmRequestTypeService(IHttpClient client)
    {
        this.client = client;
    }
    
    public async Task<JsmIssueType[]> GetAllIssueTypes(CancellationToken ctx)
    {
        return await client.Get<JsmIssueType[]>("/rest/api/latest/issuetype", ctx);
    }

    public async Task<JsmCollectionModel<JsmRequestType>> GetAllRequestTypes(string serviceDeskId, CancellationToken ctx)
    {
        // serviceDeskId goes into the path exactly as given, with no escaping, so it must already
        // be valid as a path segment.
        return await client.Get<JsmCollectionModel<JsmRequestType>>($"/rest/servicedeskapi/servicedesk/{serviceDeskId}/requesttype", ctx);
    }
}
