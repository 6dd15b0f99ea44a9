/*
 * Builds an authenticated HTTP client for one ServiceNow instance. It first posts the connection's
 * credentials to the instance's oauth_token.do endpoint using the OAuth password grant. It then
 * reads the access token from the JSON reply and creates a second client with base address
 * BaseUrl/api/ and a Bearer Authorization header. That client is wrapped in RawHttpClient for the
 * change service. A failed status, or a reply that cannot be read as JSON, becomes a
 * ServiceNowRequestException.
 */
namespace Octopus.Server.Extensibility.ServiceNowIntegration.Client;

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api;
using Octopus.Server.Extensibility.ServiceNowIntegration.Domain;

public class ServiceNowClientFactory(IOctopusHttpClientFactory httpClientFactory, ISystemLog systemLog) : IServiceNowClientFactory
{
    public async Task<IHttpClient> Create(ServiceNowIntegrationConnection connectionData, CancellationToken ctx)
    {
        var authorizedClient = await BuildAuthorisedClient(connectionData, ctx);

        return new RawHttpClient(authorizedClient);
    }

    async Task<HttpClient> BuildAuthorisedClient(ServiceNowIntegrationConnection connectionData, CancellationToken ctx)
    {
        var httpClient = httpClientFactory.CreateClient();

        // The token request goes through its own client, which carries no Authorization header;
        // the URL is BaseUrl joined with /oauth_token.do as plain text.
        var response = await httpClient.PostAsync(new Uri(connectionData.BaseUrl + "/oauth_token.do"),
            new FormUrlEncodedContent(BuildOAuthRequestFormBody(connectionData)), ctx);

        if (!response.IsSuccessStatusCode)
        {
            var content = await response.Content.ReadAsStringAsync(ctx);
            systemLog.Warn($"Unable to authenticate to ServiceNow instance with status: {response.StatusCode} - {content}");
            throw new ServiceNowRequestException(response.StatusCode, "Unable to authenticate with ServiceNow");
        }

        var json = await response.Content.ReadAsStringAsync(ctx);

        try
        {
            var oAuthDetails = JsonConvert.DeserializeObject<OAuthResponse>(json);

            // A fresh client is created for the API, so the token-request client's settings do not
            // carry over.
            var authorizedClient = httpClientFactory.CreateClient();
            // The trailing slash matters: relative paths such as sn_chg_rest/change are then
            // appended under /api/ instead of replacing its last segment.
            authorizedClient.BaseAddress = new Uri(connectionData.BaseUrl + "/api/");
            authorizedClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {oAuthDetails?.AccessToken}");

            systemLog.Verbose($"Successfully authorised with {connectionData.BaseUrl}");
            return authorizedClient;
        }
        catch (JsonException)
        {
            throw new ServiceNowRequestException(response.StatusCode, "Failed to authenticate with ServiceNow");
        }
    }

    IEnumerable<KeyValuePair<string, string>> BuildOAuthRequestFormBody(ServiceNowIntegrationConnection connectionData)
    {
        // Password grant form, sending the user's name and password together with the OAuth client
        // id and secret.
        return new[]
        {
            new KeyValuePair<string, string>("grant_type", "password"),
            new KeyValuePair<string, string>("username", connectionData.Username),
            new KeyValuePair<string, string>("password", connectionData.UserPassword?.Value),
            new KeyValuePair<string, string>("client_id", connectionData.OAuthClientId),
            new KeyValuePair<string, string>("client_secret", connectionData.OAuthClientSecret?.Value)
        };
    }
}
