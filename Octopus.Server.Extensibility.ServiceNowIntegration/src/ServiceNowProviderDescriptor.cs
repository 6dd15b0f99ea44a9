/*
 * Describes the ServiceNow ITSM provider: both display names are "ServiceNow", and the approval
 * provider id is "servicenow".
 */
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.MessageContracts.Features.Approvals;

namespace Octopus.Server.Extensibility.ServiceNowIntegration;

public class ServiceNowProviderDescriptor : IItsmProviderDescriptor
{
    public string ShortName => "ServiceNow";
    public string FullName => ShortName;
    public ApprovalProviderId ProviderId => new("servicenow");
}
