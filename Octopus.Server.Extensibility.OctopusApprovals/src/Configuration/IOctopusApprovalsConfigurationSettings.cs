/*
 * A settings-provider interface for the built-in approvals provider, adding no members to the
 * shared one.
 */
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;

namespace Octopus.Server.Extensibility.OctopusApprovals.Configuration
{
    public interface IOctopusApprovalsConfigurationSettings : IConfigurationSettingsProvider
    {
    }
}
