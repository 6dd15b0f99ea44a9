/*
 * Converts between the stored configuration and the API resource. MapToResource copies the flags
 * and connections out, with tokens turned into sensitive values. ModifyModel writes an incoming
 * resource back and replaces the whole connection list, matching connections by Id so that an
 * existing stored token can be carried over.
 */
using System;
using System.Linq;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;
using Octopus.Server.Extensibility.HostServices.Mapping;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;

internal class JiraServiceManagementIntegrationConfigurationMap : IExtensionConfigurationDocumentMapping<JiraServiceManagementIntegrationConfiguration, JiraServiceManagementIntegrationConfiguration.JsonColumn>
{
    /// <summary>
    /// The mapping id equals the store's singleton id, which ties this map to that single document.
    /// </summary>
    public static string Id => JiraServiceManagementIntegrationConfigurationStore.SingletonId;
}

internal static class JiraServiceManagementIntegrationConfigurationMapper
{
    public static JiraServiceManagementIntegrationConfigurationResource MapToResource(JiraServiceManagementIntegrationConfiguration model)
    {
        var resource = new JiraServiceManagementIntegrationConfigurationResource
        {
            Id = model.Id,
            IsEnabled = model.IsEnabled,
            WorkNotesIsEnabled = model.WorkNotesIsEnabled
        };

        foreach (var connection in model.Connections)
        {
            resource.Connections.Add(new JiraServiceManagementIntegrationConnectionResource
            {
                Id = connection.Id,
                ConnectionName = connection.ConnectionName,
                BaseUrl = connection.BaseUrl,
                Username = connection.Username,
                Token = connection.Token.ToSensitiveValue()
            });
        }

        return resource;
    }

    public static void ModifyModel(JiraServiceManagementIntegrationConfigurationResource resource, JiraServiceManagementIntegrationConfiguration model)
    {
        model.IsEnabled = resource.IsEnabled;
        model.WorkNotesIsEnabled = resource.WorkNotesIsEnabled;
        
        // The snapshot is taken before Clear so that the lookup below can still find the old
        // connections and their tokens.
        var originalConnections = model.Connections.ToArray();
        model.Connections.Clear();
        
        // Example: stored connections a and b, incoming a and one without an Id. The result is a,
        // then a new connection with a fresh id, and b is dropped.
        foreach (var incomingConnection in resource.Connections)
        {
            var originalConnection = originalConnections.FirstOrDefault(c => c.Id == incomingConnection.Id);

            // A null Id gets a 32-character hex Guid (format N), and null strings become empty.
            // The matched original token, or null for a new connection, is passed as the fallback
            // for the incoming token.
            var connection = new Connection
            {
                Id = incomingConnection.Id ?? Guid.NewGuid().ToString("N"),
                BaseUrl = incomingConnection.BaseUrl ?? string.Empty,
                Username = incomingConnection.Username ?? string.Empty,
                ConnectionName = incomingConnection.ConnectionName ?? string.Empty,
                Token = incomingConnection.Token.ToSensitiveStringOrExisting(originalConnection?.Token)
            };

            model.Connections.Add(connection);
        }
    }
}
