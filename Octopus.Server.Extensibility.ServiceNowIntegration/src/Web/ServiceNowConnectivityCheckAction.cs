/*
 * Serves a POST endpoint that lets a user with the ConfigureServer system permission test a
 * ServiceNow connection. A request without an Id becomes a new connection model. A request with an
 * Id is laid over the stored connection of that Id, keeping stored secrets the request leaves
 * blank. The resulting connection is checked for missing fields, then a client is created and a
 * GET is sent to "sn_chg_rest/change/model". Apart from the permission failure, every outcome,
 * exceptions included, comes back as a 200 carrying a ConnectivityCheckResponse with an Info or
 * Error message.
 */
using Microsoft.AspNetCore.Http;
using Octopus.Core.Features.UserPermissions;
using Octopus.Core.Resources;
using Octopus.Server.Extensibility.Resources.Configuration;
using Octopus.Server.Extensibility.ServiceNowIntegration.Client;
using Octopus.Server.Extensibility.ServiceNowIntegration.Client.Model;
using Octopus.Server.Extensibility.ServiceNowIntegration.Configuration;
using Octopus.Server.Extensibility.ServiceNowIntegration.Domain;
using Octopus.Server.Extensibility.Web.Extensions;
using Octopus.Server.MessageContracts.Features.Users;
using Octopus.Server.Extensibility.Authentication.HostServices;
using Microsoft.AspNetCore.Mvc;
using Octopus.Data.Model;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Web;

public class ServiceNowConnectivityCheckAction : SystemScopedApiController
{
    public const string ConnectionTest = "/api/servicenow-integration/connectivity-test";
    private readonly IServiceNowClientFactory serviceNowClientFactory;
    private readonly IServiceNowIntegrationConfigurationStore serviceNowIntegrationConfigurationStore;
    private readonly IUserPermissionService userPermissionService;

    public ServiceNowConnectivityCheckAction(
        IServiceNowClientFactory serviceNowClientFactory,
        IServiceNowIntegrationConfigurationStore serviceNowIntegrationConfigurationStore,
        IUserPermissionService userPermissionService)
    {
        this.serviceNowClientFactory = serviceNowClientFactory;
        this.serviceNowIntegrationConfigurationStore = serviceNowIntegrationConfigurationStore;
        this.userPermissionService = userPermissionService;
    }

    [HttpPost(ConnectionTest)]
    public async Task<ObjectResult> TestConnection(ServiceNowConnectionCheckRequest serviceNowConnectionCheckRequest, CancellationToken ctx)
    {
        // Callers that are not an Octopus principal, or that lack ConfigureServer, get a 401 with
        // no body before any connection data is read.
        if (!UserCanConfigureServer())
        {
            return new UnauthorizedObjectResult(null);
        }

        try
        {
            ServiceNowIntegrationConnection connection;

            // A null or empty Id means a connection that isn't saved yet, so only the request's
            // values are tested.
            if (string.IsNullOrEmpty(serviceNowConnectionCheckRequest.Id))
            {
                var newModel = BuildConnectionModel(serviceNowConnectionCheckRequest);

                return await CheckConnection(newModel, ctx);
            }

            connection = BuildConnectionFromPersistedData(serviceNowConnectionCheckRequest);
            if (connection == null)
            {
                // An Id that matches no stored connection is reported as an Error message inside a
                // 200 response, not as a not-found status.
                return Ok(ConnectivityCheckErrorResponse($"Could not find connection with Id '{serviceNowConnectionCheckRequest.Id}'"));
            }

            return await CheckConnection(connection, ctx);
        }
        catch (Exception ex)
        {
            // Any exception, such as a failed client creation or ServiceNow call, becomes an Error
            // message in a 200 response. Callers therefore read failures from the message body,
            // not the status code.
            return Ok(ConnectivityCheckErrorResponse(ex.Message));
        }
    }

    private static ConnectivityCheckResponse ConnectivityCheckErrorResponse(string message)
    {
        var result = new ConnectivityCheckResponse();
        result.AddMessage(ConnectivityCheckMessageCategory.Error, message);
        return result;
    }

    private ServiceNowIntegrationConnection? BuildConnectionFromPersistedData(
        ServiceNowConnectionCheckRequest serviceNowConnectionCheckRequest)
    {
        var connections = serviceNowIntegrationConfigurationStore.GetConnections();
        // Ids match case-insensitively, and stored connections with an empty Id are skipped.
        var connection = connections.FirstOrDefault(con => !string.IsNullOrEmpty(con.Id) && con.Id.Equals(serviceNowConnectionCheckRequest.Id, StringComparison.OrdinalIgnoreCase));
        if (connection == null)
        {
            return null;
        }

        // Non-secret fields are always taken from the request, even when blank. A blank request
        // value then shows up as missing in the field check instead of falling back to the stored
        // value.
        connection.Username = serviceNowConnectionCheckRequest.Username;
        connection.BaseUrl = serviceNowConnectionCheckRequest.BaseUrl;
        connection.OAuthClientId = serviceNowConnectionCheckRequest.OAuthClientId;

        // If the user has not updated the Password or OAuthClientSecret, non are supplied in the check request,
        // we want to use the ones already present in the connection
        if (!string.IsNullOrEmpty(serviceNowConnectionCheckRequest.UserPassword))
        {
            // Example: a request with an empty UserPassword and OAuthClientSecret "s2" tests with
            // the stored password and the secret "s2".
            connection.UserPassword = serviceNowConnectionCheckRequest.UserPassword.ToSensitiveString();
        }
        if (!string.IsNullOrEmpty(serviceNowConnectionCheckRequest.OAuthClientSecret))
        {
            connection.OAuthClientSecret = serviceNowConnectionCheckRequest.OAuthClientSecret.ToSensitiveString();
        }

        return connection;
    }

    private static ServiceNowIntegrationConnection BuildConnectionModel(ServiceNowConnectionCheckRequest serviceNowConnectionCheckRequest)
    {
        // Unlike the persisted path, every field, secrets included, comes from the request alone.
        return new ServiceNowIntegrationConnection
        {
            Id = serviceNowConnectionCheckRequest.Id,
            BaseUrl = serviceNowConnectionCheckRequest.BaseUrl,
            OAuthClientId = serviceNowConnectionCheckRequest.OAuthClientId,
            Username = serviceNowConnectionCheckRequest.Username,

            OAuthClientSecret = serviceNowConnectionCheckRequest.OAuthClientSecret.ToSensitiveString(),
            UserPassword = serviceNowConnectionCheckRequest.UserPassword.ToSensitiveString()
        };
    }

    private async Task<ObjectResult> CheckConnection(ServiceNowIntegrationConnection connection, CancellationToken ctx)
    {
        // Missing fields stop the check before any client is created or network call made.
        var isMissingFieldDetails = ConnectionDetailsIncomplete(connection, out var missingFields);
        if (isMissingFieldDetails)
        {
            return Ok(ConnectivityCheckErrorResponse($"Connection details missing: {string.Join(",", missingFields)}"));
        }

        var snowClient = await serviceNowClientFactory.Create(connection, ctx);
        // The response body is not used; the call only has to complete for the check to report
        // success. Any exception it raises is turned into an Error message by TestConnection.
        await snowClient.Get<ServiceNowApiResultModelBase>("sn_chg_rest/change/model", ctx);

        var response = new ConnectivityCheckResponse();
        response.AddMessage(ConnectivityCheckMessageCategory.Info, "Connection successful");
        return Ok(response);
    }

    /// <summary>
    /// All five fields are required: base URL, both the username and password pair, and the OAuth
    /// client id and secret. Names are collected in that order. Example: with Username empty and no
    /// client secret, but the rest filled, the message reads "Connection details missing:
    /// Username,OAuthClientSecret".
    /// </summary>
    private static bool ConnectionDetailsIncomplete(ServiceNowIntegrationConnection connectionData, out List<string> missingFields)
    {
        // Fail if anything is missing here.
        missingFields = new List<string>();
        if (string.IsNullOrEmpty(connectionData.BaseUrl)) missingFields.Add(nameof(connectionData.BaseUrl));
        if (string.IsNullOrEmpty(connectionData.Username)) missingFields.Add(nameof(connectionData.Username));
        if (string.IsNullOrEmpty(connectionData.OAuthClientId)) missingFields.Add(nameof(connectionData.OAuthClientId));
        if (string.IsNullOrEmpty(connectionData.UserPassword?.Value))
            missingFields.Add(nameof(connectionData.UserPassword));
        if (string.IsNullOrEmpty(connectionData.OAuthClientSecret?.Value)) missingFields.Add(nameof(connectionData.OAuthClientSecret));

        return missingFields.Any();
    }

    private bool UserCanConfigureServer()
    {
        // The pattern check turns away unauthenticated or non-Octopus principals without a
        // permission lookup.
        return User is IOctopusPrincipal principal
            && userPermissionService.HasSystemPermission(principal.Id.ToUserId(), Permission.ConfigureServer);
    }
}
