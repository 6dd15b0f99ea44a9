/*
 * Identifies this approvals provider to the ITSM core: both names are "OctopusApprovals" and the
 * provider id wraps "octopus".
 */
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.MessageContracts.Features.Approvals;

namespace Octopus.Server.Extensibility.OctopusApprovals;

public class OctopusApprovalsProviderDescriptor : IItsmProviderDescriptor
{
    public string ShortName => "OctopusApprovals";

    public string FullName => ShortName;

    public ApprovalProviderId ProviderId => new("octopus");
}
