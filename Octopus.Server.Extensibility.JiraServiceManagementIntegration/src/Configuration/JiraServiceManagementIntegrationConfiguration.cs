/*
 * Holds the stored settings document for the integration. The enabled flag, schema version,
 * connections and customer comment switch all live in one JSON column object, and the public
 * properties only forward to it. DeepClone copies that column, with a separate copy of every
 * connection.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Octopus.Data.Model.Cloning;
using Octopus.Data.Model.Equatable;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;

public class JiraServiceManagementIntegrationConfiguration : ExtensionConfigurationDocument
{
    JsonColumn Json { get; set; } = new JsonColumn();

    /// <summary>
    /// Uses the store's singleton id, so a single document holds the configuration for all
    /// connections.
    /// </summary>
    public JiraServiceManagementIntegrationConfiguration() : base(JiraServiceManagementIntegrationConfigurationStore.SingletonId, "JiraServiceManagementIntegration", "Octopus Deploy", "1.0")
    {
    }

    /// <summary>
    /// NotMapped keeps these forwarding properties out of the table mapping, so their values are
    /// stored only through Json.
    /// </summary>
    [NotMapped]
    public override string ConfigurationSchemaVersion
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
    public List<Connection> Connections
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
    internal class JsonColumn : ExtensionConfigurationJsonColumn, IDeepCloneable<JsonColumn>
    {
        public List<Connection> Connections { get; set; } = new();
        /// <summary>
        /// Defaults to true, so a newly created document starts with comments turned on.
        /// </summary>
        public bool WorkNotesIsEnabled { get; set; } = true;

        public JsonColumn() : base()
        {
        }

        protected JsonColumn(JsonColumn source) : base(source)
        {
            // A null list stays null. Otherwise each connection is cloned, so the copy shares no
            // Connection objects with the source.
            Connections = source.Connections?.Select(x => x.DeepClone()).ToList();
            WorkNotesIsEnabled = source.WorkNotesIsEnabled;
        }

        public override JsonColumn DeepClone()
        {
            return new JsonColumn(this);
        }
    }
}
