/*
 * Converts the ServiceNow integration settings between the stored model and the API resource.
 * MapToResource copies each field and turns the user password and the OAuth client secret into
 * sensitive values. ModifyModel writes an incoming resource onto an existing model and rebuilds
 * its connection list. For each connection, it passes the matching old connection's secrets to
 * ToSensitiveStringOrExisting together with the incoming ones.
 */
using System;
using System.Linq;
using Octopus.Server.Extensibility.HostServices.Mapping;
using Octopus.Server.Extensibility.ServiceNowIntegration.Domain;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Configuration
{
    static class ServiceNowIntegrationConfigurationMapper
    {
        public static ServiceNowIntegrationConfigurationResource MapToResource(ServiceNowIntegrationConfiguration model)
        {
            return new ServiceNowIntegrationConfigurationResource
            {
                Id = model.Id,
                IsEnabled = model.IsEnabled,
                WorkNotesIsEnabled = model.WorkNotesIsEnabled,
                Connections = model.Connections.Select(c => new ServiceNowIntegrationConnectionResource
                {
                    Id = c.Id,
                    ConnectionName = c.ConnectionName,
                    BaseUrl = c.BaseUrl,
                    Username = c.Username,
                    UserPassword = c.UserPassword.ToSensitiveValue(),
                    OAuthClientId = c.OAuthClientId,
                    OAuthClientSecret = c.OAuthClientSecret.ToSensitiveValue()
                }).ToList()
            };
        }

        public static void ModifyModel(ServiceNowIntegrationConfigurationResource resource, ServiceNowIntegrationConfiguration model)
        {
            model.IsEnabled = resource.IsEnabled;
            model.WorkNotesIsEnabled = resource.WorkNotesIsEnabled;
            // The current connections are copied before the list is cleared, because this copy is
            // the only place the old secrets can still be read from.
            var oldConnections = model.Connections.ToArray();
            model.Connections.Clear();
            foreach (var incomingConnection in resource.Connections)
            {
                // Old and incoming connections are matched by Id. An incoming connection with a
                // null Id or an unknown Id gets a null old connection, so a null is passed as the
                // existing secret.
                var oldConnection = oldConnections.FirstOrDefault(c => c.Id == incomingConnection.Id);
                // Connections missing from the resource are dropped from the model. A null Id
                // becomes a new GUID in "N" format, which is 32 hex digits with no hyphens. A null
                // name or URL becomes an empty string, while the username and client id are copied
                // as given.
                model.Connections.Add(new ServiceNowIntegrationConnection
                {
                    Id = incomingConnection.Id ?? Guid.NewGuid().ToString("N"),
                    ConnectionName = incomingConnection.ConnectionName ?? string.Empty,
                    BaseUrl = incomingConnection.BaseUrl ?? string.Empty,
                    Username = incomingConnection.Username,
                    UserPassword = incomingConnection.UserPassword.ToSensitiveStringOrExisting(oldConnection?.UserPassword),
                    OAuthClientId = incomingConnection.OAuthClientId,
                    OAuthClientSecret = incomingConnection.OAuthClientSecret.ToSensitiveStringOrExisting(oldConnection?.OAuthClientSecret)
                });
            }
        }
    }
}
