/*
 * Holds the extension's settings as one configuration document identified by
 * "servicenow-integration". Each public property below is marked NotMapped and reads and writes
 * through the private JsonColumn instance. The schema version, enabled flag, connection list and
 * work-notes flag therefore all sit in that one nested object rather than in separately mapped
 * members.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Octopus.Data.Model;
using Octopus.Data.Model.Cloning;
using Octopus.Data.Model.Equatable;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;
using Octopus.Server.Extensibility.ServiceNowIntegration.Domain;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Configuration;

public class ServiceNowIntegrationConfiguration : ExtensionConfigurationDocument
{
    public ServiceNowIntegrationConfiguration()
        : base("servicenow-integration", "ServiceNowIntegration", "Octopus Deploy", "1.0")
    {
    }
    
    private JsonColumn Json { get; set; } = new();
    
    [NotMapped]
    public override string? ConfigurationSchemaVersion
    {
        get => Json.ConfigurationSchemaVersion;
        set => Json.ConfigurationSchemaVersion = value;
    }

    [NotMapped]
    public override bool IsEnabled
    {
        get => Json.IsEnabled;
        set => Json.IsEnabled = value;
    }

    [NotMapped]
    public List<ServiceNowIntegrationConnection> Connections
    {
        get => Json.Connections;
        set => Json.Connections = value;
    }
    
    [NotMapped]
    public bool WorkNotesIsEnabled
    {
        get => Json.WorkNotesIsEnabled;
        set => Json.WorkNotesIsEnabled = value;
    }

    [GenerateIDeepCloneable]
    [GenerateIEquatable]
    internal class JsonColumn : ExtensionConfigurationJsonColumn
    {
        public List<ServiceNowIntegrationConnection> Connections { get; set; } = [];
        
        /// <summary>
        /// A new document starts with work notes enabled and with an empty Connections list.
        /// </summary>
        public bool WorkNotesIsEnabled { get; set; } = true;
    }
}
