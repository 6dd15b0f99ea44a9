/*
 * Binds the Octopus Approvals configuration document to its JSON column type and exposes its
 * identifier, which the settings provider reports as its own Id.
 */
using System.Linq.Expressions;
using Octopus.Data.Model;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;

namespace Octopus.Server.Extensibility.OctopusApprovals.Configuration
{
    class ApprovalsConfigurationMap : IExtensionConfigurationDocumentMapping<OctopusApprovalsConfiguration, OctopusApprovalsConfiguration.JsonColumn>
    {
        public static string Id => "octopus-approvals";
    }
}
