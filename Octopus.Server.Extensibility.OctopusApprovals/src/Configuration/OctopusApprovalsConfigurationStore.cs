/*
 * Keeps the single Octopus Approvals configuration document under a fixed id and answers whether
 * the feature is enabled.
 */
using Octopus.Core.RelationalStorage;
using Octopus.Data.Storage.Configuration;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;

namespace Octopus.Server.Extensibility.OctopusApprovals.Configuration
{
    public class OctopusApprovalsConfigurationStore : ExtensionConfigurationStore<OctopusApprovalsConfiguration>, IOctopusApprovalsConfigurationStore
    {
        /// <summary>
        /// Same string as the first argument of the configuration document's base constructor; the
        /// database initializer loads the document by this key.
        /// </summary>
        public const string SingletonId = "octopus-approvals";

        public OctopusApprovalsConfigurationStore(IConfigurationStore configurationStore)
            : base(configurationStore)
        {
        }

        public override string Id => SingletonId;

        public bool IsEnabled()
        {
            // Reads only the IsEnabled property of the document, synchronously.
            return GetProperty(doc => doc.IsEnabled);
        }

        /// <summary>
        /// Read by the settings provider as its ConfigurationSetName and Description.
        /// </summary>
        public static string ConfigurationSetName = "Octopus Approvals";
        public static string ConfigurationSetDescription = "Octopus Approvals settings.";
    }
}
