/*
 * Declares the store for the Octopus Approvals configuration document and adds a synchronous check
 * of whether the feature is enabled.
 */
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;

namespace Octopus.Server.Extensibility.OctopusApprovals.Configuration
{
    public interface IOctopusApprovalsConfigurationStore : IExtensionConfigurationStore<OctopusApprovalsConfiguration>
    {
        bool IsEnabled();
    }
}
