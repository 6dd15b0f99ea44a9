/*
 * Serves a POST endpoint that lets a system administrator test a Jira Service Management
 * connection before or after saving it. A request without an Id is tested as given; a request with
 * an Id is merged with the stored connection, so saved secrets can be reused while the URL and
 * username come from the form. The new or merged connection is checked for required fields, then a
 * service desk client is created and asked for its service desks. Every outcome except a failed
 * permission check is returned as 200 with a ConnectivityCheckResponse carrying either a success
 * or an error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Octopus.Core.Features.UserPermissions;
using Octopus.Core.Resources;
using Octopus.Data.Model;
using Octopus.Server.Extensibility.Authentication.HostServices;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Precondition;
using Octopus.Server.Extensibility.Resources.Configuration;
using Octopus.Server.Extensibility.Web.Extensions;
using Octopus.Server.MessageContracts.Features.Users;
using static Octopus.Server.Extensibility.Resources.Configuration.ConnectivityCheckMessageCategory;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Web;

[ApiController]
public class JiraServiceManagementConnectivityCheckAction(
    IJiraServiceManagementIntegrationConfigurationStore jsmIntegrationConfigurationStore,
    IJsmServiceDeskServiceFactory serviceDeskServiceFactory,
    IUserPermissionService userPermissionService) : SystemScopedApiController
{
    /// <summary>
    /// Route shared with the HttpPost attribute below.
    /// </summary>
    public const string ConnectionTest = "/api/jiraservicemanagement-integration/connectivity-test";

    [HttpPost(ConnectionTest)]
    public async Task<ObjectResult> TestConnection(JiraServiceManagementConnectionCheckRequest jiraServiceManagementConnectionCheckRequest, CancellationToken ctx)
    {
        // Checked before anything else, so callers without AdministerSystem get 401 and learn
        // nothing about stored connections.
        if (!CallerHasAdministerSystemPermission())
        {
            return new UnauthorizedObjectResult(null);
        }

        try
        {
            if (string.IsNullOrEmpty(jiraServiceManagementConnectionCheckRequest.Id))
            {
                // Brand new body given in the request, so use it
                Connection viaRequestConnection = BuildConnectionModel(jiraServiceManagementConnectionCheckRequest);
                return await CheckConnection(viaRequestConnection, ctx);
            }

            Connection? viaDbConnection = BuildConnectionFromPersistedData(jiraServiceManagementConnectionCheckRequest);

            if (viaDbConnection is null)
            {
                // they gave an Id we don't recognise so the test cannot work
                return Ok(ConnectivityCheckErrorResponse($"Could not find connection with Id '{jiraServiceManagementConnectionCheckRequest.Id}'"));
            }

            return await CheckConnection(viaDbConnection, ctx);

        }
        catch (Exception e)
        {
            // Any exception, including one from creating the client, becomes an error message with
            // a 200 status rather than a server error.
            return Ok(ConnectivityCheckErrorResponse(e.Message));
        }
    }

    static ConnectivityCheckResponse ConnectivityCheckErrorResponse(string message)
    {
        var errorResponse = new ConnectivityCheckResponse();
        errorResponse.AddMessage(ErrorShortCircuit, message);
        return errorResponse;
    }

    private Connection? BuildConnectionFromPersistedData(JiraServiceManagementConnectionCheckRequest jiraServiceManagementConnectionCheckRequest)
    {
        // Try and find a matching connection by ID from the DB and send back the prepacked connection ready for TestConnection
        var storedConnection = jsmIntegrationConfigurationStore.GetConnections()
            .FirstOrDefault(con => !string.IsNullOrEmpty(con.Id) && con.Id.Equals(jiraServiceManagementConnectionCheckRequest.Id, StringComparison.OrdinalIgnoreCase));

        // Ids were matched ignoring case and skipping stored connections with empty Ids; no match
        // gives null, which the caller reports as an unknown Id.
        if (storedConnection is null)
        {
            return null;
        }

        // Use everything from the persisted configuration
        // Except the base URL and username which we'll take from the request
        // else the UI/the user can't easily test in both Test states (state of config as provided in UI vs state of stored config)
        // because there is no way to pass the connection with unsaved changes and stored secrets
        storedConnection.BaseUrl = jiraServiceManagementConnectionCheckRequest.BaseUrl;
        storedConnection.Username = jiraServiceManagementConnectionCheckRequest.Username;

        // If a custom token creds has been passed in the request, use this too
        if (!string.IsNullOrEmpty(jiraServiceManagementConnectionCheckRequest.Token))
        {
            // A blank token in the request keeps the stored token, so a saved secret is tested
            // without the UI sending it back.
            storedConnection.Token = jiraServiceManagementConnectionCheckRequest.Token.ToSensitiveString();
        }

        return storedConnection;
    }

    /// <summary>
    /// Copies the request fields as they are; missing values are caught afterwards by the
    /// completeness check.
    /// </summary>
    static Connection BuildConnectionModel(JiraServiceManagementConnectionCheckRequest jiraServiceManagementConnectionCheckRequest)
    {
        Connection storedConnection = new()
        {
            Id = jiraServiceManagementConnectionCheckRequest.Id,
            BaseUrl = jiraServiceManagementConnectionCheckRequest.BaseUrl,
            Username = jiraServiceManagementConnectionCheckRequest.Username,
            Token = jiraServiceManagementConnectionCheckRequest.Token.ToSensitiveString()
        };
        return storedConnection;
    }

    private async Task<ObjectResult> CheckConnection(Connection connection, CancellationToken ctx)
    {
        // Missing fields are joined in the order BaseUrl, Token, Username, e.g. "Connection
        // details missing: BaseUrl,Token" when both are empty.
        if (ConnectionDetailsIncomplete(connection, out List<string> missingFields))
        {
            return Ok(ConnectivityCheckErrorResponse("Connection details missing: " + string.Join(",", missingFields)));
        }

        // Created outside the inner try, so a failure here reaches TestConnection's handler and is
        // reported without the "Failed:" prefix.
        var serviceDeskService = await serviceDeskServiceFactory.Create(connection, ctx);
        try
        {
            // A null Values list counts as empty, and reaching no service desk is treated as
            // failure even though the call itself succeeded.
            var serviceDesks = (await serviceDeskService.GetAll(ctx)).Values ?? [];
            if (!serviceDesks.Any())
            {
                return Ok(ConnectivityCheckErrorResponse("Failed: Unable to access any projects. Ensure user account details are correct and has access to at least one project."));
            }

            ConnectivityCheckResponse response = new();
            response.AddMessage(Success, "Connection successful");
            return Ok(response);
        }
        catch (Exception ex)
        {
            return Ok(ConnectivityCheckErrorResponse($"Failed: {ex.Message}"));
        }
    }

    /// <summary>
    /// Token counts as missing when it is null or its value is empty; the null-forgiving operators
    /// rely on both callers passing a built connection.
    /// </summary>
    static bool ConnectionDetailsIncomplete(Connection? connectionData, out List<string> missingFields)
    {
        missingFields = [];

        if (string.IsNullOrEmpty(connectionData!.BaseUrl))
        {
            missingFields.Add(nameof(connectionData.BaseUrl));
        }

        if (string.IsNullOrEmpty(connectionData!.Token?.Value))
        {
            missingFields.Add(nameof(connectionData.Token));
        }

        if (string.IsNullOrEmpty(connectionData!.Username))
        {
            missingFields.Add(nameof(connectionData.Username));
        }

        return missingFields.Any();
    }

    bool CallerHasAdministerSystemPermission()
    {
        // Any principal that is not an Octopus principal is refused.
        if (User is not IOctopusPrincipal principal)
        {
            return false;
        }

        return userPermissionService.HasSystemPermission(principal.Id.ToUserId(), Permission.AdministerSystem);
    }
}
