/*
 * Defines the Octopus Approvals configuration document, whose schema version and enabled flag live
 * in a JSON column rather than in columns of their own.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Octopus.Data.Model.Cloning;
using Octopus.Data.Model.Equatable;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;

namespace Octopus.Server.Extensibility.OctopusApprovals.Configuration
{
    public class OctopusApprovalsConfiguration : ExtensionConfigurationDocument
    {
        /// <summary>
        /// Initialised so the property accessors have a column to read and write on a freshly
        /// constructed document.
        /// </summary>
        JsonColumn Json { get; set; } = new();

        /// <summary>
        /// The first argument matches the store's SingletonId, the key the database initializer
        /// loads.
        /// </summary>
        public OctopusApprovalsConfiguration() :
            base("octopus-approvals", "OctopusApprovals", "Octopus Deploy", "1.0")
        {
        }

        /// <summary>
        /// NotMapped keeps these overrides from being mapped separately; reads and writes go
        /// through Json, so the column holds the stored values.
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

        [GenerateIDeepCloneable]
        [GenerateIEquatable]
        internal partial class JsonColumn : ExtensionConfigurationJsonColumn
        {
        }
    }
}
