/*
 * Reads the integration's one settings document through the server's configuration store, under a
 * static id that the document constructor and the settings provider also use. Each getter pulls a
 * single property through the base class's GetProperty. This lets callers get the connections or
 * either flag without loading the document themselves.
 */
using System.Collections.Generic;
using Octopus.Data.Model;
using Octopus.Data.Storage.Configuration;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;

internal class JiraServiceManagementIntegrationConfigurationStore : ExtensionConfigurationStore<JiraServiceManagementIntegrationConfiguration>, IJiraServiceManagementIntegrationConfigurationStore
{
    public JiraServiceManagementIntegrationConfigurationStore(IConfigurationStore configurationStore) : base(configurationStore)
    {
    }

    public override string Id => SingletonId;
    /// <summary>
    /// This key is shared by the document, the mapping and the settings provider, so changing it
    /// breaks the link to the settings already stored.
    /// </summary>
    public static string SingletonId = "jiraservicemanagement-integration";
    /// <summary>
    /// The settings provider reports these two strings as the settings group's name and
    /// description.
    /// </summary>
    public static string ConfigurationSetName = "Jira Service Management Integration";
    public static string ConfigurationSetDescription = "Jira Service Management Integration settings.";

    public List<Connection> GetConnections()
    {
        return GetProperty(doc => doc.Connections);
    }

    public bool IsEnabled()
    {
        return GetProperty(doc => doc.IsEnabled);
    }
    
    /// <summary>
    /// The document's JSON column sets this flag to true on creation, so a fresh document reads
    /// true until it is turned off.
    /// </summary>
    public bool WorkNotesIsEnabled()
    {
        return GetProperty(doc => doc.WorkNotesIsEnabled);
    }
}
