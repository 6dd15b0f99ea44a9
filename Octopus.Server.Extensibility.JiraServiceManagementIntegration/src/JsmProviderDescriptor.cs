/*
 * Identifies the Jira Service Management provider to shared ITSM code by short name, display name
 * and the approval provider id "jsm".
 */
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.MessageContracts.Features.Approvals;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration;

class JsmProviderDescriptor : IItsmProviderDescriptor
{
    public string ShortName => "JSM";
    public string FullName => "Jira Service Management";
    public ApprovalProviderId ProviderId => new("jsm");
}
